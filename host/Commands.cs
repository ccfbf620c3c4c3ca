/*
 * Turns text command lines into simulated input and a text report. Run splits off the verb and
 * dispatches it: tap touches the screen centre, and click and drag locate an active object by name
 * through Find and call its EventSystem handler interfaces directly. Mouse and wait pass straight
 * to Host, while show builds a snapshot of active screens, texts, progress bars, coins, the runner
 * and moving hazards. Each input command ends with Host.Step, and drag also calls it once for
 * every frame of movement.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Malee.Hive.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunMoRun
{
    /// <summary>
    /// A player's commands: tap, click NAME, drag NAME DX DY, mouse BUTTON X Y, wait SECONDS, show, quit.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Where the player's taps, clicks and drags press: the screen's centre.
        /// </summary>
        private static Vector2 Centre => new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>
        /// Runs one command line; false when the player quits.
        /// </summary>
        public static bool Run(string line, TextWriter output)
        {
            // Splits into at most two parts, the verb and everything after it, so names with
            // spaces stay whole; the remainder is trimmed again because spaces after the verb can
            // remain in it.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and keeps the caller's loop going.
            if (words.Length == 0) { return true; }
            string rest = words.Length > 1 ? words[1].Trim() : "";

            // Verbs match exactly, so case matters.
            switch (words[0])
            {
                case "tap":
                    Host.Touch(Centre);
                    Host.Step();
                    break;
                case "click":
                    Click(rest, output);
                    break;
                case "drag":
                    // The last two words are DX and DY and everything before them is the name,
                    // rejoined with single spaces: "drag World List 0 -300" drags "World List" by
                    // (0, -300).
                    string[] d = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (d.Length < 3 || !IsNumber(d[d.Length - 2]) || !IsNumber(d[d.Length - 1])) { output.WriteLine("usage: drag NAME DX DY"); break; }
                    Drag(string.Join(" ", d.Take(d.Length - 2)), new Vector2(Number(d[d.Length - 2]), Number(d[d.Length - 1])), output);
                    break;
                case "mouse":
                    string[] m = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Needs exactly three words: an integer button and two coordinates.
                    if (m.Length != 3 || !int.TryParse(m[0], out _) || !IsNumber(m[1]) || !IsNumber(m[2])) { output.WriteLine("usage: mouse BUTTON X Y"); break; }
                    Host.Mouse(int.Parse(m[0]), new Vector2(Number(m[1]), Number(m[2])));
                    Host.Step();
                    break;
                case "wait":
                    // With no argument it waits one second; a non-number is refused here, before
                    // Number could throw on it.
                    if (rest.Length > 0 && !IsNumber(rest)) { output.WriteLine("usage: wait SECONDS"); break; }
                    Host.Run(rest.Length > 0 ? Number(rest) : 1f);
                    break;
                case "show":
                    // Write, not WriteLine, because every line of Show's text already ends in a
                    // newline.
                    output.Write(Show());
                    break;
                case "quit":
                    // Returning false is what stops the caller's read loop.
                    return false;
                default:
                    output.WriteLine("unknown command: " + words[0] + " (tap, click NAME, drag NAME DX DY, mouse BUTTON X Y, wait SECONDS, show, quit)");
                    break;
            }
            return true;
        }

        /// <summary>
        /// Presses the active, interactable object of that name as Unity's EventSystem would.
        /// </summary>
        private static void Click(string name, TextWriter output)
        {
            GameObject target = Find(name, output);
            if (!target) { return; }

            Selectable selectable = target.GetComponent<Selectable>();
            // A missing Selectable does not block the press; only a Selectable that is switched to
            // non-interactable does.
            if (selectable && !selectable.interactable)
            {
                output.WriteLine("\"" + name + "\" is not interactable");
                return;
            }

            var data = new PointerEventData { button = PointerEventData.InputButton.Left, position = Centre };
            // Down, up, then click, in that order, sent only to the target's own components;
            // handlers on parent objects get nothing, so the name must be that of the object
            // holding the handler.
            foreach (var handler in target.GetComponents<IPointerDownHandler>()) { handler.OnPointerDown(data); }
            foreach (var handler in target.GetComponents<IPointerUpHandler>()) { handler.OnPointerUp(data); }
            foreach (var handler in target.GetComponents<IPointerClickHandler>()) { handler.OnPointerClick(data); }
            Host.Step();
        }

        /// <summary>
        /// Drags the active object of that name by (DX, DY) screen pixels over a few frames, as Unity's EventSystem would.
        /// </summary>
        private static void Drag(string name, Vector2 delta, TextWriter output)
        {
            GameObject target = Find(name, output);
            if (!target) { return; }

            // The delta is spread evenly over eight frames: for (0, -300) the pointer moves 37.5
            // pixels further each frame and ends 300 below the centre on frame 8.
            const int frames = 8;
            var data = new PointerEventData { button = PointerEventData.InputButton.Left, position = Centre };
            // Called once, at the centre, before any movement.
            foreach (var handler in target.GetComponents<IInitializePotentialDragHandler>()) { handler.OnInitializePotentialDrag(data); }
            for (int frame = 1; frame <= frames; frame++)
            {
                data.position = Centre + delta * frame / frames;
                // the drag begins where the pointer first moved to, so that first move scrolls nothing
                if (frame == 1) { foreach (var handler in target.GetComponents<IBeginDragHandler>()) { handler.OnBeginDrag(data); } }
                foreach (var handler in target.GetComponents<IDragHandler>()) { handler.OnDrag(data); }
                Host.Step();
            }
            // The drag ends at the final position, followed by one more step.
            foreach (var handler in target.GetComponents<IEndDragHandler>()) { handler.OnEndDrag(data); }
            Host.Step();
        }

        /// <summary>
        /// The active object of that name, a selectable one first.
        /// </summary>
        private static GameObject Find(string name, TextWriter output)
        {
            // Among several active objects of that name, one with a Selectable wins; ties keep
            // whatever order FindObjectsOfType returns.
            GameObject target = Object.FindObjectsOfType<Transform>()
                .Select(t => t.gameObject)
                .Where(g => g.name == name && g.activeInHierarchy)
                .OrderBy(g => g.GetComponent<Selectable>() ? 0 : 1)
                .FirstOrDefault();

            if (!target) { output.WriteLine("no active object named \"" + name + "\""); }
            return target;
        }

        /// <summary>
        /// What a player would see: the active screens and their texts, the coins, the runner.
        /// </summary>
        private static string Show()
        {
            var text = new StringBuilder();
            text.AppendLine("scene: " + Host.CurrentScene);

            // Only active screens are found. Each lists the non-empty texts whose nearest UIScreen
            // ancestor is that screen, so a text inside a nested screen appears once, under the
            // inner one; newlines become spaces to keep one line per screen.
            foreach (UIScreen screen in Object.FindObjectsOfType<UIScreen>())
            {
                var texts = screen.GetComponentsInChildren<Text>()
                    .Where(t => !string.IsNullOrEmpty(t.text) && Owner(t) == screen)
                    .Select(t => t.name + "=\"" + t.text.Replace("\n", " ") + "\"");
                text.AppendLine("screen " + screen.name + ": " + string.Join(", ", texts));
            }

            // Texts under no screen at all are gathered on a single line of their own.
            var loose = Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text) && Owner(t) == null).Select(t => t.name + "=\"" + t.text.Replace("\n", " ") + "\"");
            if (loose.Any()) { text.AppendLine("texts: " + string.Join(", ", loose)); }

            // The best value is added only when it is above zero.
            foreach (ProgressBar bar in Object.FindObjectsOfType<ProgressBar>()) { text.AppendLine("progress " + bar.name + ": " + ProgressBar.ProgressToString(bar.Progress) + (bar.BestProgress > 0 ? ", best " + ProgressBar.ProgressToString(bar.BestProgress) : "")); }
            // A row counts as the player's when its background colour exactly equals its
            // userColor.
            foreach (HighScoreItem row in Object.FindObjectsOfType<HighScoreItem>().Where(r => r.background.color == r.userColor)) { text.AppendLine("your row: " + row.nameId.text); }

            GoldenMos coins = TorravioData.User.goldenMos;
            text.AppendLine("coins: banked " + coins.Saved + ", session " + coins.session + ", shown " + coins.TotalSession);

            Player player = Object.FindObjectOfType<Player>();
            if (player)
            {
                Vector3 p = player.transform.position;
                var powers = new[] { player.Powerups.HasProtectiveShieldRaw ? "shield" : null, player.Powerups.HasMagnet ? "magnet" : null, player.Powerups.HasTripleJump ? "triple jump" : null }.Where(n => n != null);
                // Invariant culture keeps the decimal point a dot whatever the machine's locale;
                // powers that are off become null and are filtered out.
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "player: ({0:0.0}, {1:0.0}) {2}, lives {3}", p.x, p.y, player.CurrentState, (int)GameSession.lives) + (powers.Any() ? ", powers: " + string.Join(", ", powers) : ""));
                // Camera.main needs a camera tagged MainCamera, and each scene builder tags one.
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "view: camera x {0:0.0}", Camera.main.transform.position.x) + string.Concat(Object.FindObjectsOfType<ParallaxBackground>().Select(b => string.Format(CultureInfo.InvariantCulture, ", {0} x {1:0.0}", b.name, b.transform.position.x))));
            }
            foreach (MovableHazard hazard in Object.FindObjectsOfType<MovableHazard>())
            {
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "hazard {0} moving: x {1:0.0}", hazard.name, hazard.transform.position.x));
            }
            return text.ToString();
        }

        /// <summary>
        /// GetComponentInParent checks the text's own object first, then its parents, and gives
        /// null when no UIScreen is above it.
        /// </summary>
        private static UIScreen Owner(Component component)
        {
            return component.GetComponentInParent<UIScreen>();
        }

        private static float Number(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Float with thousands allowed is the style set float.Parse uses by default, so Number can
        /// parse any string accepted here.
        /// </summary>
        private static bool IsNumber(string value)
        {
            return float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _);
        }
    }
}
