/*
 * Shows an on/off audio toggle. Awake highlights the button that matches App.enabledAudio. Each
 * button click swaps the two colors and saves the choice through App.instance.SaveEnabledAudio,
 * and the close button plays a sound and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel : MonoBehaviour
{
    public Image onBtn;
    public Image offBtn;
    public Color32 enabledColor;
    public Color32 disabledColor;

    public void OnClickCloseBtn() {
        App.instance.PlaySE(App.instance.closeBtnSE);
        Destroy(gameObject);
    }

    /// <summary>
    /// Calls the click handlers directly, so opening the panel also saves the current setting
    /// again. When audio is on, it also plays posiBtnSE.
    /// </summary>
    void Awake() {
        if (App.enabledAudio) {
            OnClickOnBtn();
        }
        else {
            OnClickOffBtn();
        }
    }

    public void OnClickOnBtn() {
        onBtn.SetColor(enabledColor);
        offBtn.SetColor(disabledColor);
        App.instance.SaveEnabledAudio(true);
        App.instance.PlaySE(App.instance.posiBtnSE);
    }
    public void OnClickOffBtn() {
        onBtn.SetColor(disabledColor);
        offBtn.SetColor(enabledColor);
        App.instance.SaveEnabledAudio(false);
    }
}
