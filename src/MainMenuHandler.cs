using UnityEngine;

/// <summary>
/// Receives OnUIButtonClick(button) from the main menu's SendBtnClickMsg buttons, on the object
/// named "MainMenuHandler", and acts by the button's name.
/// </summary>
public class MainMenuHandler : MonoBehaviour
{
	private bool m_TorchOn = false;

	void OnUIButtonClick(GameObject button)
	{
		switch (button.name)
		{
		case "Button1 (button_about)":
			// The same movie galdarixStart plays on the first run.
			Handheld.PlayFullScreenMovie("instructions.m4v", Color.black, FullScreenMovieControlMode.CancelOnInput);
			break;
		case "Button2 (button_offers)":
			GaldarixUtils.OpenURL(Preferences.Instance.offersUrl);
			break;
		case "Button3 (button_instructions)":
			InstructionsHelper.Instance.StartInstructionsSlideShow();
			break;
		case "Button4 (button_torch)":
			m_TorchOn = !m_TorchOn;
			CameraDevice.Instance.SetFlashTorchMode(m_TorchOn);
			break;
		}
	}
}
