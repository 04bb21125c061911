/*
 * Holds one model's settings: registration order, unlock price, fourteen achievement values, five
 * time strings and a shooting flag. A single positional constructor fills them.
 */
using UnityEngine;

public class model_params_t {

public int reg_order;
public int unlock_price;
/// <summary>
/// Always 14 entries; the constructor fills indexes 0 to 13 from a0 to a13.
/// </summary>
public int [] achs = new int[14];
public string time1;
public string time2;
public string time3;
public string time_demo;
public string time_super;
public bool have_shooting;

//------------------------------------------------------------------------------
public model_params_t( int o, int u,
	int a0, int a1, int a2, int a3, int a4, int a5, int a6, int a7, int a8,
	int a9, int a10, int a11, int a12, int a13,
	string t1, string t2, string t3, string td, string ts, bool hs ){
	this.reg_order = o;
	this.unlock_price = u;
	this.achs[0] = a0;
	this.achs[1] = a1;
	this.achs[2] = a2;
	this.achs[3] = a3;
	this.achs[4] = a4;
	this.achs[5] = a5;
	this.achs[6] = a6;
	this.achs[7] = a7;
	this.achs[8] = a8;
	this.achs[9] = a9;
	this.achs[10] = a10;
	this.achs[11] = a11;
	this.achs[12] = a12;
	this.achs[13] = a13;
	this.time1 = t1;
	this.time2 = t2;
	this.time3 = t3;
	this.time_demo = td;
	this.time_super = ts;
	this.have_shooting = hs;
}
public string get_identifier(){
	// Finds the model's info by reg_order and returns "???" when none matches.
	info_t i = Loader.me.find_info_by_order( this.reg_order );
	if( i == null ) return "???";
	return i.identifier;
}

} // model_params_t
