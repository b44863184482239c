/*
 * Forwards this object's click, carrying this game object, as a message to a target found by name
 * once at Start, filling in default method and target names for empty fields.
 */
using UnityEngine;

public class SendBtnClickMsg : MonoBehaviour
{
    public string m_FunctionName;
    public string m_TargetName;
    private GameObject m_TargetObj = null;

    void Start()
    {
        if (string.IsNullOrEmpty(m_FunctionName))
        {
            m_FunctionName = "OnUIButtonClick";
        }

        if (string.IsNullOrEmpty(m_TargetName))
        {
            m_TargetName = "MainMenuHandler";
        }

        m_TargetObj = GameObject.Find(m_TargetName);
    }

    void OnClick()
    {
        // MainMenu.ToogleBusyState disables this component to block forwarding.
        if (base.enabled && (null != m_TargetObj))
        {
            m_TargetObj.SendMessage(m_FunctionName, this.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
}
