/// <summary>
/// Lists kinds of variable value, with UNDEFINED as zero and the default.
/// </summary>
public enum CVAR_TYPE
{
	UNDEFINED,
	STRING,
	INT,
	FLOAT,
	COLOR,
	VECTOR2,
	VECTOR3,
	VECTOR4
};
