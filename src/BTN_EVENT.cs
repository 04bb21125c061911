/// <summary>
/// Enumerates three button event kinds: down, up and repeat.
/// </summary>
public enum BTN_EVENT
{
	DOWN, 
	UP, 
	REPEAT
};
