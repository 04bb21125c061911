/// <summary>
/// Holds two flag words and a button identifier, all set together by the constructor.
/// </summary>
public class custom_flag_t
{

	public uint op_flag;

	public uint save_flag;

	public C.H btn_id;


	public custom_flag_t (uint _op_flag, uint _save_flag, C.H _btn_id)
	{
		op_flag = _op_flag;
		save_flag = _save_flag;
		btn_id = _btn_id;
	}
}
