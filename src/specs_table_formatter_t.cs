/*
 * Recolours table cells by column: column -1 gets color2 and bold, column 0 gets color1, and other
 * columns keep their values.
 */
using UnityEngine;

internal class specs_table_formatter_t : formatter_t
{
	public specs_table_formatter_t()
	{
	}

	public override void override_column(int table, int column, ref uint flags, ref uint color)
	{
		const uint color1 = 0xFF80FF80;
		const uint color2 = 0xFF80FFFF;
		switch (column) {
        case -1: color = color2; flags |= HUD.HUDF_BOLD; break;
        case  0: color = color1; break;
		}
	}
}
