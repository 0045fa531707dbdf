// The start: a console program that does the Unity player's part and no more. It registers the scenes and
// resources, loads scene 0 (or the index given), and runs frames while it reads typed commands:
// wait S | press X | hold X | release X | move H V | turn X Y | click NAME | look | quit
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Counts the Host.Heard entries already printed, so each look lists only the sounds heard
        /// since the previous one.
        /// </summary>
        static int heardSince;

        public static int Main(string[] args)
        {
            // A fixed seed makes each run produce the same random sequence.
            UnityEngine.Random.InitState(7);
            Scenes.Register();
            // The first argument picks the scene index. It is parsed outside the try, so a
            // non-number ends the program with an exception.
            SceneManager.LoadScene(args.Length > 0 ? int.Parse(args[0]) : 0);
            Host.Frame();
            Console.WriteLine("Scene " + SceneManager.GetActiveScene().name + ". Commands: wait S, press X, hold X, release X, move H V, turn X Y, click NAME, look, quit");
            string line;
            // The loop ends on a quit request, on the end of input, or when Command returns false.
            while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // Empty entries are dropped, so extra spaces between words are harmless.
                var p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with "#" are skipped, so scripted input can carry
                // comments.
                if (p.Length == 0 || p[0].StartsWith("#")) continue;
                // Only argument, format and index errors are reported and the loop continues. For
                // example, "wait" with no number fails on p[1] and prints "? wait (...)". Any
                // other exception still ends the program.
                try
                {
                    if (!Command(p)) break;
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + line + " (" + ex.Message + ")");
                }
            }
            Console.WriteLine("Bye.");
            // The process exits with code 0 here.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same way under every system locale.
        /// </summary>
        static float F(string s) => float.Parse(s, Inv);

        /// <summary> Runs one typed command; false to stop. </summary>
        public static bool Command(string[] p)
        {
            switch (p[0])
            {
                case "wait": Host.Run(F(p[1])); break;
                // Each key action is followed by exactly one frame so its effect can be seen.
                // Longer spans need wait.
                case "press": Host.Press(p[1]); Host.Frame(); break;
                case "hold": Host.Hold(p[1]); Host.Frame(); break;
                case "release": Host.Release(p[1]); Host.Frame(); break;
                // Unlike the other input commands, move runs no frame; the values take effect with
                // the next frame that some other command runs.
                case "move": Host.Axis("Horizontal", F(p[1])); Host.Axis("Vertical", F(p[2])); break;
                // The vertical turn is optional and defaults to 0.
                case "turn": Host.AxisOnce("Mouse X", F(p[1])); Host.AxisOnce("Mouse Y", p.Length > 2 ? F(p[2]) : 0f); Host.Frame(); break;
                case "click":
                    // The button is matched by its exact object name, such as "Start", and the
                    // first match wins.
                    var button = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => b.name == p[1]);
                    if (button == null) throw new ArgumentException("no button " + p[1]);
                    button.SendMessage("OnClick");
                    Host.Frame();
                    break;
                case "look": Console.Write(Look()); break;
                case "quit": return false;
                default: throw new ArgumentException("unknown command");
            }
            // A command can also end the loop by causing a quit request, for example a menu
            // button.
            return !Host.QuitRequested;
        }

        /// <summary>
        /// Multiplies the widget's alpha by the alpha of every UIPanel on its own object and on
        /// each parent. A widget at 1 under a panel at 0 gives 0, and Look treats anything up to
        /// 0.01 as hidden.
        /// </summary>
        static float Alpha(UIWidget w)
        {
            float a = w.alpha;
            for (var t = w.transform; t != null; t = t.parent) { var panel = t.GetComponent<UIPanel>(); if (panel != null) a *= panel.alpha; }
            return a;
        }

        /// <summary>
        /// The height difference is ignored. The bearing is the turn from the player's heading,
        /// from -180 to 180, positive clockwise: facing 0 with a target 3 m east and 4 m north
        /// gives "5.0 m, bearing 37".
        /// </summary>
        static string Where(Transform from, Vector3 to)
        {
            var d = to - from.position;
            d.y = 0;
            float bearing = Mathf.DeltaAngle(from.eulerAngles.y, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
            return string.Format(Inv, "{0:0.0} m, bearing {1:0}", d.magnitude, bearing);
        }

        /// <summary> What the screen shows. </summary>
        public static string Look()
        {
            var s = new StringBuilder();
            s.AppendFormat(Inv, "-- {0}, {1:0.0} s\n", SceneManager.GetActiveScene().name, Time.time);
            // Only labels that are visible through their panels and have text are listed.
            var labels = UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => Alpha(l) > 0.01f && l.text.Length > 0).Select(l => "[" + l.text + "]");
            s.Append("labels: ").Append(string.Join(" ", labels)).Append('\n');
            // The fill bar exists only in the title scene, so this line appears only there.
            var fill = UnityEngine.Object.FindObjectOfType<TitleUIComp>()?.FillBar;
            if (fill != null) s.AppendFormat(Inv, "loading bar: {0:0%}\n", fill.fillAmount);
            var ui = MainUI.Instance;
            var player = UnityEngine.Object.FindObjectOfType<DJunglePlayer>();
            // The HUD section needs both MainUI and a player, so the title scene prints only
            // labels, the bar and sounds.
            if (ui != null && player != null)
            {
                var wave = ui.WavePanel.Label_Wave;
                s.AppendFormat(Inv, "wave panel: {0}\n", Alpha(wave) > 0.01f ? wave.text : "-");
                // Children 3 and 2 are the Title and Distance labels, in the order Scenes.HUD
                // creates them, after the Arrow and Icon sprites.
                s.AppendFormat(Inv, "objective: {0}\n", ui.ObjectiveMarker.activeSelf ? ui.ObjectiveMarker.transform.GetChild(3).GetComponent<UILabel>().text
                    + " " + ui.ObjectiveMarker.transform.GetChild(2).GetComponent<UILabel>().text : "-");
                // A grenade icon counts as available when its colour is white.
                int grenades = ui.GrenadeIcons.GetComponentsInChildren<UI2DSprite>().Count(g => g.color == Color.white);
                s.AppendFormat(Inv, "crosshair: {0}, fire mode: {1}, syringe: {2:0%}, grenades: {3}, pause: {4}\n", ui.CMode, ui.WModeIcon.spriteName,
                    ui.SyringeMeter.fillAmount, grenades, ui.PausePanel.alpha > 0 ? "shown" : "-");
                var weapon = player.CurrentWeapon;
                s.AppendFormat(Inv, "player: hp {0}, at ({1:0.0}, {2:0.0}), heading {3:0}, weapon {4} {5}/{6}{7}\n", player.CurrentHP, player.transform.position.x,
                    player.transform.position.z, player.transform.eulerAngles.y, weapon?.Property.WeaponName, weapon?.Property.CurrentAmmo,
                    weapon?.Property.CurrentReserveAmmo, player.Dead ? ", DEAD" : "");
                // Living zombies are sorted by squared distance, which gives the same order as
                // distance. Only the eight nearest are listed, but the count covers them all.
                var enemies = UnityEngine.Object.FindObjectsOfType<ZombieAI>().Where(z => !z.Dead).OrderBy(z => (z.transform.position - player.transform.position).sqrMagnitude).ToList();
                s.AppendFormat(Inv, "enemies: {0} alive\n", enemies.Count);
                foreach (var z in enemies.Take(8))
                    s.AppendFormat(Inv, "  {0} hp {1}, {2}\n", z.name.Replace("(Clone)", ""), z.CurrentHP, Where(player.transform, z.transform.position));
                // Only the two nearest ammo boxes are listed.
                foreach (var box in UnityEngine.Object.FindObjectsOfType<DJungleAmmoItem>().OrderBy(b => (b.transform.position - player.transform.position).sqrMagnitude).Take(2))
                    s.AppendFormat(Inv, "  ammo box, {0}\n", Where(player.transform, box.transform.position));
                foreach (var item in UnityEngine.Object.FindObjectsOfType<DJungleItem>())
                    s.AppendFormat(Inv, "  weapon {0}, {1}\n", item.name.Replace("(Clone)", ""), Where(player.transform, item.transform.position));
            }
            // Repeated sounds since the last look are printed once each.
            s.Append("heard: ").Append(string.Join(", ", Host.Heard.Skip(heardSince).Distinct())).Append('\n');
            heardSince = Host.Heard.Count;
            return s.ToString();
        }
    }
}
