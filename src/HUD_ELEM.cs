/// <summary>
/// Names fifteen HUD element kinds; BUTTON is zero and the default.
/// </summary>
public enum HUD_ELEM
{
	BUTTON,
	LABEL,
	BOX,
	LINK,
	IMAGE,
	IMAGE2,
	IMAGE3,
	CUSTOM_LIST,
	TEXT_FIELD,
	PASS_FIELD,
	CUSTOM_ELEM,
	RECT,
	FRAME,
	CHECK_BOX,
	GRADIENT
};
