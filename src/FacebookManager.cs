using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Facebook sign-in. GameManager.GGSir calls LogIn when no user name is stored; on success the user's
/// id and name are stored and GGSir runs again, which shows the welcome dialog.
/// </summary>
public class FacebookManager : MonoBehaviour {
	public static FacebookManager Instance{ get; set; }

	void Awake () {
		Instance = this;
		if (!FB.IsInitialized) {
			FB.Init();
		}
	}

	public void LogIn () {
		FB.LogInWithReadPermissions(new List<string>{ "public_profile" }, AuthCallback);
	}

	// A cancelled or failed login does nothing more.
	void AuthCallback (ILoginResult result) {
		if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn) {
			Debug.Log("Facebook login cancelled.");
			return;
		}
		PlayerPrefs.SetString("UserId", AccessToken.CurrentAccessToken.UserId);
		FB.API("/me?fields=name", HttpMethod.GET, NameCallback);
	}

	void NameCallback (IGraphResult result) {
		if (!string.IsNullOrEmpty(result.Error)) {
			Debug.LogWarning(result.Error);
			return;
		}
		PlayerPrefs.SetString("UserName", result.ResultDictionary["name"].ToString());
		GameManager.Instance.GGSir(true);
	}
}
