using UnityEngine;

/// <summary>
/// Tells every ChromeTabActiveChange when the browser tab is hidden (false) or shown again (true). The
/// engine reports it as application focus.
/// </summary>
public class ChromeTabActiveChecker : MonoBehaviour
{
    public interface ChromeTabActiveChange
    {
        void OnTabActiveStateChange(bool state);
    }

    private void OnApplicationFocus(bool focus)
    {
        HelperFunction.InvokeInterfaceMethod<ChromeTabActiveChange>(obj => obj.OnTabActiveStateChange(focus));
    }
}
