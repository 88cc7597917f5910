/*
 * Opens the grid window (157803) with button 3 of the servers screen and waits until image
 * controls 500 to 503 each show video at 640x480; it then checks that Back returns to window
 * 157800 and leaves every slot on the offline texture.
 */
using MediaPortal.GUI.Library;
using Xunit;

namespace belsaVia.Tests
{
    public class GridScreenTests : Host
    {
        [Fact]
        public void Grid_PlaysFourCamerasAtOnceAndStopsThemOnBack()
        {
            OpenServersScreen(StartServer());
            GUIWindowManager.Click(3);
            Assert.Equal(157803, GUIWindowManager.ActiveWindow);
            for (var slot = 0; slot < 4; slot++)
                ShowUntil(@"image 50" + slot + @": \[talrania:video" + slot + @"-\d+\] 640x480");

            var grid = GUIWindowManager.GetWindow(157803);
            GUIWindowManager.Back();
            Assert.Equal(157800, GUIWindowManager.ActiveWindow);
            for (var slot = 0; slot < 4; slot++)
                Assert.Equal("[talrania:offline]", ((GUIImage)grid.GetControl(500 + slot)).FileName);
        }
    }
}
