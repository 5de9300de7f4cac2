/*
 * A Valheim BepInEx plugin that lets the player wrap sign text in TextMeshPro color and size tags,
 * chosen from a panel added below the game's text-input dialog. Awake binds three config strings,
 * applies the Harmony patches and registers two debug console commands. When the dialog is shown
 * for a sign, the Show postfix builds the panel once, makes it visible and strips tags from the
 * field. The panel's buttons change the static color and size indices and redraw the preview.
 * Before OnEnter or OnInput, Compose wraps the field text in tags built from those indices, at
 * most once per opening.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SignStyler
{
    /// <summary>
    /// Цвет и размер текста знаков из панели под окном ввода.
    /// Отладка: signtest [текст], signfonts.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    public class SignStylerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string PluginGUID    = "SYVALIX.SignStyler";
        public const string PluginName    = "SignStyler";
        public const string PluginVersion = "0.4.1";

        /// <summary>
        /// These entries are re-read each time the UI calls Colors, Sizes or Stamps, but the dots
        /// and stamp buttons are created only once, from the values present when the panel is
        /// built.
        /// </summary>
        internal static ConfigEntry<string> CfgColors;
        internal static ConfigEntry<string> CfgSizes;
        internal static ConfigEntry<string> CfgStamps;

        void Awake()
        {
            // Ten default colors. Panel color index 0 means no color, so dot i stands for index
            // i+1 and for Colors()[i].
            CfgColors = Config.Bind("Style", "Colors",
                "#E5B246,#FF3B30,#4CC94C,#4CA6FF,#FFFFFF,#B04CF0,#FF7A00,#FF6EC7,#2EE6D6,#A8E82A",
                "Цвета точек (hex через запятую). Первая точка в панели — без цвета");
            // Sizes stay strings. ComposeStyled inserts them verbatim into the tag, while
            // RefreshPreview parses them as integers.
            CfgSizes = Config.Bind("Style", "Sizes", "10,15,20,25,30,40,50,100,150,200,300",
                "Размеры шрифта в абсолютных единицах (тег <size=N>), через запятую");
            // Stamps parses this value: a slot with no text after '=' gets no button. The preview
            // turns the two characters backslash-n into a line break, but the stamp button puts
            // the snippet into the field unchanged.
            CfgStamps = Config.Bind("Style", "Stamps",
                "1=|2=|3=|4=|5=|6=",
                "Шаблоны: слоты через '|', формат Номер=Вставка (вставка пуста = кнопки нет). "
                + "\\n = новая строка. Пример: 1=<color=white><size=30>Ресурсы");

            // CreateClassProcessor applies only the patch methods declared in SignStylerPatches.
            new Harmony(PluginGUID).CreateClassProcessor(typeof(SignStylerPatches)).Patch();

            // signtest writes straight to the sign under the crosshair and bypasses the input
            // dialog and the panel state.
            new Terminal.ConsoleCommand("signtest", "signtest [текст] — применить тестовый стиль к знаку под прицелом (отладка)",
                args => { ApplyToHoveredSign(BuildTestText(args)); });
            new Terminal.ConsoleCommand("signfonts", "список TMP-шрифтов, загруженных в памяти (отладка)",
                args => { LogFonts(true); });

            ZLog.Log("[SignStyler] " + PluginVersion + " загружен");
        }

        /// <summary>
        /// Args[0] holds the command name, so only the words after it are joined. For example,
        /// "signtest Iron Mine" gives "&lt;color=#FF3B30&gt;&lt;size=40&gt;Iron
        /// Mine&lt;/size&gt;&lt;/color&gt;". With no words, the built-in default text is used.
        /// </summary>
        static string BuildTestText(Terminal.ConsoleEventArgs args)
        {
            string text = "Кузница";
            if (args != null && args.Args != null && args.Args.Length > 1)
                text = string.Join(" ", args.Args, 1, args.Args.Length - 1);
            return "<color=#FF3B30><size=40>" + text + "</size></color>";
        }

        /// <summary>
        /// Casts a ray from the game camera along its forward direction, up to 50 units. Returns
        /// null when there is no local player, no camera, no hit, or when the hit collider has no
        /// Sign on itself or a parent.
        /// </summary>
        static Sign FindHoveredSign()
        {
            Player player = Player.m_localPlayer;
            if (!player || !GameCamera.instance) return null;
            // Every layer except Ignore Raycast (layer 2) is used if the player's own mask cannot be
            // read by reflection.
            int mask = Physics.DefaultRaycastLayers;
            // If the field is missing, AccessTools returns null and the ?. keeps the default mask.
            // The type check below also ignores a value that is not a LayerMask.
            object m = AccessTools.Field(typeof(Player), "m_removeRayMask")?.GetValue(player);
            if (m is LayerMask) mask = (LayerMask)m;
            if (Physics.Raycast(GameCamera.instance.transform.position,
                    GameCamera.instance.transform.forward, out RaycastHit hit, 50f, mask))
                return hit.collider.GetComponentInParent<Sign>();
            return null;
        }

        /// <summary>
        /// Reports failure through both the log and a centered HUD message, then returns without
        /// changing anything.
        /// </summary>
        static void ApplyToHoveredSign(string styledText)
        {
            Sign sign = FindHoveredSign();
            if (sign == null)
            {
                ZLog.Log("[SignStyler] signtest: знак под прицелом не найден");
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "[SignStyler] Наведи прицел на знак и повтори signtest");
                return;
            }
            ZLog.Log("[SignStyler] signtest: применяю к знаку '" + sign.name + "': " + styledText);
            sign.SetText(styledText);
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "[SignStyler] Применено — смотри на табличку");
        }

        /// <summary>
        /// Lets LogFonts write the list only once, unless it is called with force set to true,
        /// which is how signfonts calls it.
        /// </summary>
        static bool _fontsLogged;

        internal static void LogFonts(bool force)
        {
            if (_fontsLogged && !force) return;
            _fontsLogged = true;
            // FindObjectsOfTypeAll also returns font assets loaded in memory but not used by any
            // object in the scene.
            var fonts = Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>();
            var sb = new System.Text.StringBuilder();
            sb.Append($"[SignStyler] TMP-шрифтов в памяти: {fonts.Length}");
            foreach (var f in fonts) sb.Append("\n[SignStyler]   font: ").Append(f.name);
            ZLog.Log(sb.ToString());
        }
    }

    /// <summary>
    /// При открытии окна ввода для знака показывает панель и снимает теги с текста;
    /// перед записью (ENTER) оборачивает текст выбранным цветом и размером.
    /// </summary>
    public static class SignStylerPatches
    {
        /// <summary>
        /// Reset to false in AfterShow. Set to true only when Compose actually changed the text.
        /// </summary>
        static bool _composed;   // текст уже обёрнут в этом открытии окна

        /// <summary>
        /// Reads the dialog's private queued-sign field by reflection. The result is null when the
        /// dialog was opened for something other than a sign, or when the field cannot be found.
        /// </summary>
        static Sign GetQueuedSign(TextInput ti)
        {
            return AccessTools.Field(typeof(TextInput), "m_queuedSign")?.GetValue(ti) as Sign;
        }

        /// <summary>
        /// Postfix on Show. The panel is built lazily on first use, then shown only for signs. The
        /// field is stripped to plain text, so "&lt;color=#FF3B30&gt;Forge&lt;/color&gt;" becomes
        /// "Forge". The old styling returns on save only if a color or size is still selected,
        /// because the indices persist between openings.
        /// </summary>
        [HarmonyPatch(typeof(TextInput), "Show")]
        [HarmonyPostfix]
        static void AfterShow(TextInput __instance)
        {
            try
            {
                _composed = false;
                bool forSign = GetQueuedSign(__instance) != null;
                SignStylerUI.EnsureBuilt(__instance);
                SignStylerUI.SetVisible(forSign);
                if (forSign)
                {
                    var field = __instance.m_inputField;
                    string stripped = SignStylerUI.StripTags(field.text);
                    // Writes back only when stripping removed something, so the field is not
                    // reassigned needlessly.
                    if (stripped != field.text) field.text = stripped;
                    // Redraws the preview for the stripped text and the color and size indices
                    // kept from earlier openings.
                    SignStylerUI.RefreshPreview();
                }
            }
            catch (Exception e) { ZLog.LogError("[SignStyler] Show postfix: " + e); }
        }

        /// <summary>
        /// Prefix: the field is rewritten before the game's OnEnter reads it.
        /// </summary>
        [HarmonyPatch(typeof(TextInput), "OnEnter")]
        [HarmonyPrefix]
        static void BeforeOnEnter(TextInput __instance) { Compose(__instance); }

        [HarmonyPatch(typeof(TextInput), "OnInput")]
        [HarmonyPrefix]
        static void BeforeOnInput(TextInput __instance) { Compose(__instance); }

        /// <summary>
        /// Runs before both OnEnter and OnInput, so the text may already be wrapped on the second
        /// call. ComposeStyled does not check for existing tags, so _composed keeps the text to one
        /// wrapping per opening of the window.
        /// </summary>
        static void Compose(TextInput ti)
        {
            try
            {
                // Non-sign dialogs are left untouched, and a second call within the same opening
                // must not add a second pair of tags.
                if (GetQueuedSign(ti) == null || _composed) return;
                var field = ti.m_inputField;
                if (field == null) return;
                string styled = SignStylerUI.ComposeStyled(field.text);
                // With no color or size selected, or an empty field, ComposeStyled returns its
                // input. The flag then stays false, so a later call in this opening can still
                // apply styling.
                if (styled != field.text)
                {
                    field.text = styled;
                    _composed = true;
                    ZLog.Log("[SignStyler] OK: пишу в знак: " + styled);
                }
            }
            catch (Exception e) { ZLog.LogError("[SignStyler] Compose: " + e); }
        }
    }

    /// <summary>
    /// Панель под окном ввода: палитра цветов, размеры и шаблоны. Все размеры абсолютные
    /// (тег <size=N>).
    /// Цвета и размеры применяются к тексту при записи (ENTER), превью — отдельная строка.
    /// </summary>
    public static class SignStylerUI
    {
        /// <summary>
        /// Root of the panel, parented under the dialog background. It stays null if Build fails
        /// before assigning it, so EnsureBuilt tries again on the next Show.
        /// </summary>
        static GameObject _drawer;
        static TMPro.TMP_Text _preview;
        /// <summary>
        /// Dots in palette order: entry i is highlighted when _colorIdx equals i+1.
        /// </summary>
        static readonly List<GameObject> _dots = new List<GameObject>();
        static TMPro.TMP_Text _sizeValue;
        static Sprite _circle;
        /// <summary>
        /// When nonzero, k selects Colors()[k-1]. Likewise, _sizeIdx k selects Sizes()[k-1].
        /// </summary>
        static int _colorIdx;   // 0 = без цвета
        static int _sizeIdx;    // 0 = обычный

        static string[] Colors() { return Split(SignStylerPlugin.CfgColors.Value); }
        static string[] Sizes() { return Split(SignStylerPlugin.CfgSizes.Value); }

        /// <summary>
        /// Splits on '|' and then at the first '='. For example, "1=&lt;color=white&gt;Res" gives
        /// ["1", "&lt;color=white&gt;Res"], and "a=b=c" gives label "a" and snippet "b=c". "=x" is
        /// skipped because the label would be empty, and "7=" is skipped because the snippet is
        /// blank.
        /// </summary>
        static string[][] Stamps()
        {
            var list = new List<string[]>();
            foreach (string raw in (SignStylerPlugin.CfgStamps.Value ?? "").Split('|'))
            {
                string item = raw.Trim();
                if (item.Length == 0) continue;
                int eq = item.IndexOf('=');                 // формат: Номер=Вставка
                if (eq <= 0) continue;
                string snippet = item.Substring(eq + 1);    // вставка может содержать '=' — после первого
                if (snippet.Trim().Length == 0) continue;   // пустая вставка = кнопки нет
                list.Add(new[] { item.Substring(0, eq), snippet });
            }
            return list.ToArray();
        }

        /// <summary>
        /// Trims each item and drops empty ones. For example, "10, 15,,20" gives ["10","15","20"];
        /// null input gives an empty array.
        /// </summary>
        static string[] Split(string csv)
        {
            var res = new List<string>();
            foreach (string raw in (csv ?? "").Split(','))
            {
                string s = raw.Trim();
                if (s.Length > 0) res.Add(s);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Exceptions from Build are logged here, so a layout failure never escapes into the Show
        /// postfix's own handler.
        /// </summary>
        internal static void EnsureBuilt(TextInput ti)
        {
            if (_drawer != null) return;          // постройка один раз, дальше только SetActive
            try { Build(ti); }
            catch (Exception e) { ZLog.LogError("[SignStyler] построение панели упало: " + e); }
        }

        internal static void SetVisible(bool visible)
        {
            // Hiding the root also hides every dot, label and button, since they are all its
            // children.
            if (_drawer != null) _drawer.SetActive(visible);   // GameObject дочерний панели — виден только с ней
        }

        // Теги в поле ввода не показываем — срезаем их целиком.
        internal static string StripTags(string s)
        {
            if (s == null) return "";
            return System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
        }

        /// <summary>
        /// Size sits inside color, and the closing tags mirror the opening order. With defaults,
        /// _colorIdx 2 and _sizeIdx 3 turn "Forge" into
        /// "&lt;color=#FF3B30&gt;&lt;size=20&gt;Forge&lt;/size&gt;&lt;/color&gt;". Null or empty
        /// text is returned as it is.
        /// </summary>
        internal static string ComposeStyled(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            bool color = _colorIdx > 0;
            bool size = _sizeIdx > 0;
            if (!color && !size) return raw;
            var sb = new System.Text.StringBuilder();
            if (color) sb.Append("<color=").Append(Colors()[_colorIdx - 1]).Append(">");
            if (size) sb.Append("<size=").Append(Sizes()[_sizeIdx - 1]).Append(">");
            sb.Append(raw);
            if (size) sb.Append("</size>");
            if (color) sb.Append("</color>");
            return sb.ToString();
        }

        /// <summary>
        /// Color is applied with a tag, but size is simulated by the preview's font size: px*0.8
        /// clamped to 12..40. So 25 gives 20, 100 gives 40, and 10 gives 12. A size that does not
        /// parse as an integer leaves the previous font size in place.
        /// </summary>
        internal static void RefreshPreview()
        {
            if (_preview == null) return;
            string content = CurrentInputText().Replace("\\n", "\n");
            // Checked after stripping, so a field holding only tags also shows the demo text.
            if (string.IsNullOrEmpty(StripTags(content))) content = "Превью";   // пустое поле — демо-текст
            string pre = "", post = "";
            if (_colorIdx > 0) { pre += "<color=" + Colors()[_colorIdx - 1] + ">"; post = "</color>" + post; }
            if (_sizeIdx > 0)
            {
                if (int.TryParse(Sizes()[_sizeIdx - 1], out int px))
                    _preview.fontSize = Mathf.Clamp(px * 0.8f, 12f, 40f);   // превью трансляцией в размер шрифта
            }
            else _preview.fontSize = 22f;
            _preview.text = pre + content + post;
            if (_sizeValue != null) _sizeValue.text = _sizeIdx == 0 ? "обычный" : Sizes()[_sizeIdx - 1];
            UpdateDotHighlight();
        }

        /// <summary>
        /// Scales the selected dot to 1.25 and resets all the others, so exactly one dot, or none
        /// at index 0, stands out.
        /// </summary>
        static void UpdateDotHighlight()
        {
            for (int i = 0; i < _dots.Count; i++)
            {
                if (_dots[i] == null) continue;
                float s = ((i + 1) == _colorIdx) ? 1.25f : 1f;
                _dots[i].GetComponent<RectTransform>().localScale = new Vector3(s, s, 1f);
            }
        }

        /// <summary>
        /// Reads the live dialog through TextInput.instance, because the listeners run long after
        /// Build has returned.
        /// </summary>
        static string CurrentInputText()
        {
            var ti = TextInput.instance;
            if (ti != null && ti.m_inputField != null) return ti.m_inputField.text ?? "";
            return "";
        }

        /// <summary>
        /// Draws a 64×64 disk once and caches it. The center is 31.5 and the radius is 30. Pixels
        /// farther than 31 are transparent, those between 28 and 31 form a dark rim, and the inside
        /// is white so the Image color tints it.
        /// </summary>
        static Sprite CircleSprite()
        {
            if (_circle != null) return _circle;
            int size = 64;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            float c = (size - 1) / 2f, radius = size / 2f - 2f;
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                Color col;
                if (d > radius + 1f) col = Color.clear;
                else if (d > radius - 2f) col = new Color(0.16f, 0.13f, 0.10f, 1f);  // тёмная обводка
                else col = Color.white;
                tex.SetPixel(x, y, col);
            }
            tex.Apply();
            _circle = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            return _circle;
        }

        /// <summary>
        /// Chooses the largest Image under the dialog panel, inactive ones included, as the dialog
        /// background. It logs every Image's name and size while searching.
        /// </summary>
        static void Build(TextInput ti)
        {
            // Самый большой дочерний Image панели — окно диалога.
            UnityEngine.UI.Image bg = null;
            float bgArea = 0;
            var logBuf = new System.Text.StringBuilder("[SignStyler] иерархия TextInput:");
            foreach (var img in ti.m_panel.GetComponentsInChildren<UnityEngine.UI.Image>(true))
            {
                var rt = img.rectTransform;
                float area = rt.rect.width * rt.rect.height;
                logBuf.Append($"\n[SignStyler]   Image '{img.gameObject.name}' {rt.rect.width}x{rt.rect.height}");
                if (area > bgArea) { bgArea = area; bg = img; }
            }
            ZLog.Log(logBuf.ToString());
            if (bg == null) { ZLog.LogError("[SignStyler] фон диалога не найден"); return; }

            // The panel is as wide as the dialog and 214 high. Its top edge hangs 8 units below
            // the dialog's bottom center, because of the bottom-center anchor and the top pivot.
            float W = bg.rectTransform.rect.width;
            const float ExtraH = 214f;
            var go = new GameObject("SignStylerDrawer", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            go.transform.SetParent(bg.rectTransform, false);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, -8f);      // зазор под диалогом
            rect.sizeDelta = new Vector2(W, ExtraH);

            var drawerImg = go.GetComponent<UnityEngine.UI.Image>();
            // Фон панели — копия фона стандартного окна.
            drawerImg.sprite = bg.sprite;
            drawerImg.type = bg.sprite != null && bg.type == UnityEngine.UI.Image.Type.Sliced
                ? UnityEngine.UI.Image.Type.Sliced
                : UnityEngine.UI.Image.Type.Simple;
            drawerImg.color = bg.color;
            _drawer = go;
            // Hidden until SetVisible, so building it for a non-sign dialog shows nothing.
            go.SetActive(false);

            // Превью — по центру, на самом пергаментном бланке панели.
            _preview = MakeLabel(ti, go.transform, "preview", W - 24f, 48f, new Vector2(12f, -10f), 22f, TMPro.TextAlignmentOptions.Midline);
            _preview.color = new Color(0.118f, 0.102f, 0.071f, 1f);  // ~#1E1A12

            // Палитра
            var cap = MakeLabel(ti, go.transform, "colorcap", 96f, 30f, new Vector2(16f, -66f), 18f, TMPro.TextAlignmentOptions.MidlineLeft);
            cap.text = "Цвет:";
            cap.color = Color.white;
            string[] colors = Colors();
            // Dots are 28 wide and start at x 114, 40 apart. Ten colors reach x 502.
            float x = 114f;
            for (int i = 0; i < colors.Length; i++)
            {
                string hex = colors[i];
                var dot = new GameObject("SignStylerDot" + i, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
                dot.transform.SetParent(go.transform, false);
                var drect = dot.GetComponent<RectTransform>();
                drect.sizeDelta = new Vector2(28f, 28f);
                var img = dot.GetComponent<UnityEngine.UI.Image>();
                img.sprite = CircleSprite();
                if (!ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out Color dotColor))
                    dotColor = Color.white;
                img.color = dotColor;

                // Captures a per-iteration copy, so each dot's click handler keeps its own index.
                int idx = i + 1;
                dot.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    _colorIdx = (_colorIdx == idx) ? 0 : idx;   // повторный клик сбрасывает
                    RefreshPreview();
                });

                // Явная геометрия «левый верх».
                drect.anchorMin = new Vector2(0f, 1f);
                drect.anchorMax = new Vector2(0f, 1f);
                drect.pivot = new Vector2(0f, 1f);
                drect.anchoredPosition = new Vector2(x, -66f);
                _dots.Add(dot);
                x += 40f;
            }

            // Размер: ‹ значение ›
            var szCap = MakeLabel(ti, go.transform, "sizecap", 96f, 30f, new Vector2(16f, -104f), 18f, TMPro.TextAlignmentOptions.MidlineLeft);
            szCap.text = "Размер:";
            szCap.color = Color.white;
            // Cycles over sizes plus the unstyled option. With 11 sizes, n is 12. Stepping back
            // from 0 gives (0-1+12)%12 = 11, the largest size, and stepping forward from 11 wraps
            // to 0.
            MakeArrowButton(ti, go.transform, new Vector2(118f, -104f), "‹", () =>
            {
                int n = Sizes().Length + 1;   // +1 — вариант «обычный»
                _sizeIdx = (_sizeIdx - 1 + n) % n;
                RefreshPreview();
            });
            // Fills the space between the arrows at x 118 and W-158, leaving a 20-unit gap on each
            // side.
            _sizeValue = MakeLabel(ti, go.transform, "sizeval", W - 356f, 30f, new Vector2(178f, -104f), 18f, TMPro.TextAlignmentOptions.Midline);
            _sizeValue.color = Color.white;
            MakeArrowButton(ti, go.transform, new Vector2(W - 158f, -104f), "›", () =>
            {
                int n = Sizes().Length + 1;
                _sizeIdx = (_sizeIdx + 1) % n;
                RefreshPreview();
            });

            // Шаблоны — кнопки с номерами.
            string[][] stamps = Stamps();
            if (stamps.Length != 0)
            {
                var stCap = MakeLabel(ti, go.transform, "stampcap", 96f, 30f, new Vector2(16f, -146f), 18f, TMPro.TextAlignmentOptions.MidlineLeft);
                stCap.text = "Шаблон:";
                stCap.color = Color.white;
                float sx = 118f;
                foreach (string[] stamp in stamps)
                {
                    string label = stamp[0], snippet = stamp[1];
                    // Width is at least 40 and grows 12 per label character: "1" gives 40, and a
                    // five-character label gives 84. The first button that would pass W-12 stops
                    // the loop, so later stamps get no button.
                    float bw = Mathf.Max(40f, 24f + label.Length * 12f);
                    if (sx + bw > W - 12f) { ZLog.LogWarning("[SignStyler] шаблон '" + label + "' не влез в панель"); break; }
                    MakeButton(ti, go.transform, new Vector2(sx, -146f), new Vector2(bw, 30f), label, () =>
                    {
                        var dialog = TextInput.instance;
                        if (dialog != null && dialog.m_inputField != null)
                        {
                            // Replaces the whole field rather than inserting at the caret. The
                            // field's change listener also redraws the preview.
                            dialog.m_inputField.text = snippet;
                            RefreshPreview();
                        }
                    });
                    sx += bw + 8f;
                }
            }

            // Любое изменение поля (ввод, кнопки шаблонов)
            var field = ti.m_inputField;
            if (field != null)
                field.onValueChanged.AddListener((string s) => RefreshPreview());

            RefreshPreview();
            ZLog.Log($"[SignStyler] панель построена: {W}x{ExtraH}, цветов {colors.Length}, размеров {Sizes().Length}, шаблонов {stamps.Length}");
        }

        /// <summary>
        /// Clones the dialog's topic label so the new label inherits its font and material, then
        /// clears its text. Raycasts are turned off so clicks reach the button underneath. It is
        /// positioned from the parent's top-left corner like the other controls.
        /// </summary>
        static TMPro.TMP_Text MakeLabel(TextInput ti, Transform parent, string name, float width, float height, Vector2 posFromLeftTop, float fontSize, TMPro.TextAlignmentOptions align)
        {
            var go = UnityEngine.Object.Instantiate(ti.m_topic.gameObject, parent);
            go.name = "SignStyler_" + name;
            var label = go.GetComponent<TMPro.TMP_Text>();
            label.fontSize = fontSize;
            label.alignment = align;
            label.text = "";
            label.enableWordWrapping = false;
            label.raycastTarget = false;
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = posFromLeftTop;
            return label;
        }

        /// <summary>
        /// Uses the same largest-area rule as Build, and is run again for every button.
        /// </summary>
        static UnityEngine.UI.Image FindPanelBackground(TextInput ti)
        {
            UnityEngine.UI.Image bg = null;
            float area = 0;
            foreach (var img in ti.m_panel.GetComponentsInChildren<UnityEngine.UI.Image>(true))
            {
                float a = img.rectTransform.rect.width * img.rectTransform.rect.height;
                if (a > area) { area = a; bg = img; }
            }
            return bg;
        }

        static void MakeArrowButton(TextInput ti, Transform parent, Vector2 pos, string text, UnityEngine.Events.UnityAction onClick)
        {
            MakeButton(ti, parent, pos, new Vector2(40f, 30f), text, onClick);
        }

        // Кнопка (‹ ›, шаблоны): фон позаимствован у панели диалога.
        static void MakeButton(TextInput ti, Transform parent, Vector2 pos, Vector2 size, string text, UnityEngine.Events.UnityAction onClick)
        {
            var btnGo = new GameObject("SignStylerBtn", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
            btnGo.transform.SetParent(parent, false);
            var rt = btnGo.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            var img = btnGo.GetComponent<UnityEngine.UI.Image>();
            var panelBg = FindPanelBackground(ti);
            if (panelBg != null && panelBg.sprite != null)
            {
                img.sprite = panelBg.sprite;
                img.type = UnityEngine.UI.Image.Type.Sliced;
                img.color = new Color(0.85f, 0.8f, 0.7f, 1f);
            }
            var lbl = MakeLabel(ti, btnGo.transform, "lbl", size.x, size.y, new Vector2(0f, 2f), Mathf.Min(20f, size.y - 6f), TMPro.TextAlignmentOptions.Midline);
            lbl.text = text;
            lbl.color = new Color(0.95f, 0.87f, 0.6f, 1f);
            lbl.enableWordWrapping = false;
            btnGo.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(onClick);
        }
    }
}
