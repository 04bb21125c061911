// Stand-in for the ManagedSteam / Steamworks binding (not the binding itself), written from the
// game's calls. No Steam client runs here, so SteamInterface stays null.
namespace ManagedSteam
{
	public interface ISteam
	{
		IUser User { get; }
	}

	public interface IUser
	{
		UserDataFolder GetUserDataFolder();
	}

	public class UserDataFolder
	{
		public string Path { get; set; }
	}
}

public static class Steamworks
{
	public static ManagedSteam.ISteam SteamInterface { get; set; }
}
