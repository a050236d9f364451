/*
 * Help menu for login trouble. Two buttons push the password or login recovery screens, and the
 * third logs an analytics event and opens the FAQ page in a web view.
 */
using UnityEngine;

public class LoginHelpViewController : ViewController
{
	public Button forgotPasswordButton;
	public Button forgotLoginButton;
	public Button contactSupportButton;

	public void Start()
	{
		forgotPasswordButton.OnTap += ForgotPasswordButton;
		forgotLoginButton.OnTap    += ForgotLoginButton;
		contactSupportButton.OnTap += ContactSupportButton;
	}

	#region Buttons
	private void ForgotPasswordButton(Button button)
	{
		Push(RootView.Instance.AppNavController.ForgotPasswordViewController);
	}

	private void ForgotLoginButton(Button button)
	{
		Push(RootView.Instance.AppNavController.ForgotLoginViewController);
	}

	private void ContactSupportButton(Button button)
	{
		// This is the only handler on this screen that records analytics.
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.LoginHelpContactSupport);
		
		EtceteraWrapper.ShowWebPage(
			Global.FAQURL,
			false,
			false,
			"FAQ"
		);
	}
	#endregion
}
