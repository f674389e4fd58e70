// Stand-in for Mirror's SimpleWebTransport (Mirror.SimpleWeb): its settings. The Mirror stand-in speaks plain TCP on port and does no TLS.
namespace Mirror.SimpleWeb;

public class SimpleWebTransport : UnityEngine.MonoBehaviour
{
    public ushort port = 7778;
    public bool sslEnabled;
    public bool clientUseWss;
    public string sslCertJson = "./cert.json";
}
