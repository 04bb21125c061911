public enum TAG
{
	TEXT, 
	NEW_LINE, 
	NEW_LINE2, // new line without scrolling down
	BOLD,
	BOLD_END,
	ITALIC,
	ITALIC_END,
	COLOR,
	COLOR_END,
	RT,
	X,
	URL,
	URL_END,
	TAB,
	TABLE,
	TABLE_END,
	/// <summary>
	/// C# accepts the trailing comma, so new tags can be appended below.
	/// </summary>
	COLUMN,
};
