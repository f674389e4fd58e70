// Stand-ins for third-party Unity assets that the scripts name: Cinemachine (only its namespace is
// used) and EGA_Laser, a laser-beam effect script (only its type is used; it draws nothing here).
namespace Cinemachine
{
    public class CinemachineBrain : UnityEngine.MonoBehaviour { }
}

public class EGA_Laser : UnityEngine.MonoBehaviour { }
