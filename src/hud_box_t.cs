using UnityEngine;

// Builder of the HUD's modal boxes (message, login, input, in-game menu and the like).
// init() opens the modal and resets the layout, the caller then adds the body elements with the
// box owner at coordinates relative to the body's top left corner, and create() measures the
// body, centres the box on the screen, moves the body into it, draws the title and the
// background and adds the button row.
public class hud_box_t
{
    public string title;
    public string[] buttons;
    public uint flags;          // box flags (HUDF_MSG_BOX, HUDF_INPUT_BOX, ...), given to the buttons
    public uint mb_flags;       // extra style flags of the buttons
    public uint owner;

    public int mb_width;        // body width
    public int body_width;
    public int body_height;
    public int body_border_x;
    public int body_border_y;
    public int btn_height;
    public int line_height;

    public uint styleflags_title;
    public uint styleflags_text;
    public Color text_color;

    public int curr_y;          // where the next body line goes

    public int x, y, w, h;      // the box on the screen, set by create()

    public hud_box_t()
    {
    }

    public void init(string _title, string[] _buttons, int _body_width, int _body_height, uint _flags, uint _owner, int def_width, uint _mb_flags)
    {
        title = _title;
        buttons = _buttons;
        body_width = _body_width;
        body_height = _body_height;
        flags = _flags;
        mb_flags = _mb_flags;
        mb_width = def_width;

        body_border_x = 10;
        body_border_y = 5;
        btn_height = 30;
        styleflags_title = HUD.HUDF_BOLD | HUD.HUDF_SHADOW | HUD.HUDF_MIDDLE;
        styleflags_text = HUD.HUDF_SHADOW;
        text_color = HUD.me.cv_mb_text_color.get_color();
        line_height = (int)HUD.me.get_string_size(styleflags_text, "Ag").y;
        curr_y = 0;
        x = y = w = h = 0;

        // open the modal: the body elements are added with its owner
        if (_owner == 0)
        {
            owner = HUD.me.push_curr_modal();
        }
        else
        {
            owner = _owner;
            HUD.me.push_curr_modal(owner);
        }
    }

    // moves y down to the next row of labels and fields, plus gap pixels; a text field reaches
    // 5 pixels past its label line on either side
    public int inc_y(ref int _y, int gap = 0)
    {
        _y += line_height + 10 + gap;
        curr_y = _y;
        return _y;
    }

    // adds the text wrapped to the body width at the current y; returns its width and the y below it
    public Vector2 body_text(string text)
    {
        hud_elem_t el = HUD.me.add_rich_text(C.H.AUTO_ID, 0, curr_y, mb_width, 1000, HUD.me.get_string(text), text_color, null, styleflags_text, owner);
        rich_text_handler_t rth = (rich_text_handler_t)el.handler;
        el.r.height = rth.text_height + 1;
        curr_y += (int)el.r.height;
        return new Vector2(el.r.width, curr_y);
    }

    public void create(int green_btn, int red_btn)
    {
        HUD hud = HUD.me;
        hud_elem_t[] body = hud.get_owner_elems(owner);

        // body size
        int bw = Mathf.Max(mb_width, body_width);
        int bh = body_height;
        if (body != null)
        {
            foreach (hud_elem_t el in body)
            {
                M.set_max(ref bw, (int)(el.r.x + el.r.width));
                M.set_max(ref bh, (int)(el.r.y + el.r.height));
            }
        }

        string t = hud.get_string(title);
        Vector2 ts = hud.get_string_size(styleflags_title, t);
        int title_h = (int)ts.y + 10;

        w = Mathf.Max(bw, (int)ts.x) + 2 * body_border_x;

        // buttons: as many in a row as their labels allow
        uint btn_flags = HUD.HUDF_BOLD | HUD.HUDF_CENTER | flags | mb_flags;
        int n = buttons != null ? buttons.Length : 0;
        int gap = 10;
        int dy = btn_height / 3;
        int avail = w - 2 * body_border_x;
        int cols = 1;
        int rows = 0;
        if (n > 0)
        {
            int max_w = 0;
            foreach (string b in buttons)
            {
                M.set_max(ref max_w, (int)hud.get_string_size(btn_flags, hud.get_string(b) + "WW").x);
            }
            cols = Mathf.Clamp((avail + gap) / (max_w + gap), 1, n);
            rows = (n + cols - 1) / cols;
        }
        int btns_h = rows > 0 ? rows * btn_height + (rows - 1) * dy + body_border_y : 0;

        h = title_h + 2 * body_border_y + bh + btns_h;
        x = (hud.WW - w) / 2;
        y = (hud.HH - h) / 2;

        // move the body into the box
        int body_x = x + body_border_x;
        int body_y = y + title_h + body_border_y;
        if (body != null)
        {
            foreach (hud_elem_t el in body)
            {
                el.r.x += body_x;
                el.r.y += body_y;
            }
        }

        // background and title, behind the body
        hud_elem_t bg_title = hud.add_gradient(C.H.AUTO_ID, x, y, w, title_h, hud.gr_blue_title, 0, owner);
        hud_elem_t bg_body = hud.add_gradient(C.H.AUTO_ID, x, y + title_h, w, h - title_h, hud.gr_blue_body, 0, owner);
        if (body != null)
        {
            hud.send_before(bg_title, body[0]);
            hud.send_before(bg_body, body[0]);
        }
        hud.add_label(C.H.AUTO_ID, x + body_border_x, y, w - 2 * body_border_x, title_h, t, Color.white, styleflags_title, owner);

        // buttons
        int by = body_y + bh + body_border_y;
        for (int i = 0; i < n; i++)
        {
            int row = i / cols;
            int in_row = Mathf.Min(cols, n - row * cols);
            int col = i - row * cols;
            int btn_w = (avail - (in_row - 1) * gap) / in_row;
            int bx = body_x + col * (btn_w + gap);

            hud_elem_t el = hud.add_button(C.H.AUTO_ID, bx, by + row * (btn_height + dy), btn_w, btn_height, buttons[i], btn_flags, owner);
            if (i == green_btn)
            {
                el.hud_renderer = hud.mb_green_buttons_renderer;
            }
            else if (i == red_btn)
            {
                el.hud_renderer = hud.mb_red_buttons_renderer;
            }
            else
            {
                el.hud_renderer = hud.mb_gray_buttons_renderer;
            }

            if (i == 0)
            {
                hud.set_curr_modal_first(el.id);
            }
        }
    }
}
