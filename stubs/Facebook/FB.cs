// Stand-in for the Facebook SDK for Unity (not the SDK itself), written from the game's calls.
// Sign-in and billing are not rebuilt: no user is signed in unless a test calls FB.set_user,
// dialogs answer cancelled and Canvas.Pay answers unpaid. FB.Init completes on the next frame, as the SDK's own
// init finishes later (the page loads its script first); the other callbacks run at once.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool is_game_shown);
	public delegate void FacebookDelegate(FBResult result);

	public interface IFacebook
	{
	}

	public enum IfNotExist
	{
		AddNew,
		ReturnNull,
	}

	public static class FBComponentFactory
	{
		static GameObject holder;

		// The component of type T on the SDK's own object, added when missing and asked to.
		public static T GetComponent<T>(IfNotExist if_not_exist) where T : MonoBehaviour
		{
			if (holder == null)
				holder = new GameObject("FacebookSdk");
			T component = holder.GetComponent<T>();
			if (component == null && if_not_exist == IfNotExist.AddNew)
				component = holder.AddComponent<T>();
			return component;
		}
	}

	// Runs the init callback on the frame after FB.Init.
	public class FBInitPending : MonoBehaviour
	{
		internal InitDelegate on_init_complete;

		void Update()
		{
			InitDelegate d = on_init_complete;
			on_init_complete = null;
			if (d != null) d();
		}
	}

	public abstract class CompiledFacebookLoader : MonoBehaviour
	{
		protected abstract IFacebook fb { get; }
	}

	public class IOSFacebook : MonoBehaviour, IFacebook
	{
	}
}

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	public static string UserId { get; private set; } = string.Empty;
	public static string AccessToken { get; private set; } = string.Empty;
	public static bool IsLoggedIn { get { return !string.IsNullOrEmpty(AccessToken); } }

	// For tests: sign a user in as the SDK would after a login.
	public static void set_user(string user_id, string access_token)
	{
		UserId = user_id;
		AccessToken = access_token;
	}

	public static void Init(Facebook.InitDelegate on_init_complete, Facebook.HideUnityDelegate on_hide_unity)
	{
		Facebook.FBComponentFactory.GetComponent<Facebook.FBInitPending>(Facebook.IfNotExist.AddNew).on_init_complete = on_init_complete;
	}

	public static void Login(string scope, Facebook.FacebookDelegate callback)
	{
		callback(new FBResult("{\"is_logged_in\":false}", "not signed in"));
	}

	public static void AppRequest(string message, string[] to, string filters, string[] exclude_ids, int? max_recipients, string data, string title, Facebook.FacebookDelegate callback)
	{
		callback(new FBResult("{\"cancelled\":true}"));
	}

	public static void Feed(string to_id, string link, string link_name, string link_caption, string link_description, string picture, string media_source, string action_name, string action_link, string reference, Dictionary<string, string[]> properties, Facebook.FacebookDelegate callback)
	{
		callback(new FBResult("{\"cancelled\":true}"));
	}

	public static class Canvas
	{
		// Nothing is paid: answers with the error code the game takes for a cancelled order.
		public static void Pay(string product, string action, int quantity, int? quantity_min, int? quantity_max, string request_id, string pricepoint_id, string test_currency, Facebook.FacebookDelegate callback)
		{
			callback(new FBResult("{\"error_code\":\"1383010\",\"error_message\":\"not paid\"}", "not paid"));
		}
	}
}
