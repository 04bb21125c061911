/*
 * Declares hooks to substitute a GameObject, order two pick results, and accept one.
 */
using UnityEngine;

public interface IMultiCast
{
	GameObject override_obj(GameObject obj);
	int compare_obj(pick_result_t a, pick_result_t b);
	bool accept_obj(GameObject a);
};
