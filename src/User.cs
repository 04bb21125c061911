/*
 * On Start, reads the Steam user's data folder into the static Path that every instance shares.
 */
using UnityEngine;

public class User : MonoBehaviour
{
	ManagedSteam.IUser user = null;

	public static string Path
	{
		get;
		private set;
	}

	void Start()
	{
		if (Steamworks.SteamInterface == null)
		{
			Debug.LogError("SteamInterface startup failed!");
			// Returning here leaves Path unchanged by this instance.
			return;
		}

		user = Steamworks.SteamInterface.User;
		Path = user.GetUserDataFolder().Path;
	}

	// Update is called once per frame
	void Update ()
	{

	}
}
