/*
 * Fades a green marker in and out. show_arrow picks the direction, and Update moves arrow_factor
 * by frame time and writes the matching alpha to every material. The SuperMesh on the same object
 * is made visible when growing starts and hidden once fading ends.
 */
using UnityEngine;

public class Arrow : MonoBehaviour {
    private const float ARROW_GROW_TIME = 0.3f;
    private const float ARROW_FADE_TIME = 0.3f;

    private enum ARROW_STATE {
        HIDDEN,
        GROW,
        SHOWN,
        HIDE
    };

    public MeshInfo		owner;
    private	ARROW_STATE	arrow_state;
    private	float		arrow_factor;

    /// <summary>
    /// Showing does nothing in SUPER_GAME mode. Hiding keeps the current factor, so a fade-out that
    /// starts mid-grow begins from that partial alpha.
    /// </summary>
    public	void	show_arrow(bool show) {
        if (show) {
            if (Disasm.me.g_mode == Disasm.GAMEMODE.SUPER_GAME) {
                return;
            }
            arrow_state = ARROW_STATE.GROW;
            gameObject.GetComponent<SuperMesh>().set_visible(true);
            arrow_factor = 0.0f;
            // This runs at once so the first frame already gets the near-zero alpha instead of
            // whatever color the materials had before.
            Update();
        } else {
            arrow_state = ARROW_STATE.HIDE;
        }
    }

    public virtual void Update() {
        switch (arrow_state) {
            case ARROW_STATE.GROW:
                // With a 0.3 s grow time, a 0.1 s frame adds one third, so the factor passes 1
                // after about three frames. It is then clamped and the state settles on SHOWN.
                arrow_factor += M.delta_time() / ARROW_GROW_TIME;
                if (arrow_factor > 1.0f) {
                    arrow_factor = 1.0f;
                    arrow_state = ARROW_STATE.SHOWN;
                }
                break;
            case ARROW_STATE.HIDE:
                arrow_factor -= M.delta_time() / ARROW_FADE_TIME;
                if (arrow_factor < 0.0f) {
                    arrow_factor = 0.0f;
                    arrow_state = ARROW_STATE.HIDDEN;
                    gameObject.GetComponent<SuperMesh>().set_visible(false);
                }
                break;
            default:
                return;
        }
        // Alpha peaks at 0.85 and scales linearly; at a factor of 0.5 it is 0.425.
        Color color = new Color(0.0f, 1.0f, 0.0f, 0.85f * arrow_factor);
        renderer.material.color = color;
        Material[] mats = renderer.materials;
        foreach (Material m in mats) {
            m.color = color;
        }
    }

} // Arrow
