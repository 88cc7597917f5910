namespace belsaVia.Configuration
{
    /// <summary>
    /// The root of ispyconfig.xml: one talrania element per configured server.
    /// </summary>
    public class config
    {
        [System.Xml.Serialization.XmlElement("talrania")]
        public configTalrania[] talrania;
    }

    public class configTalrania
    {
        public string ipaddress;
        public int port;
    }
}
