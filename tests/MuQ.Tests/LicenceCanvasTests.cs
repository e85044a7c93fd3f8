using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace MuQ.Tests
{
    /// <summary>The licence flow touches shared statics and the stored settings: run alone.</summary>
    [CollectionDefinition("Licence", DisableParallelization = true)]
    public class LicenceCollection { }

    [Collection("Licence")]
    public class LicenceCanvasTests
    {
        // ---- helpers ------------------------------------------------------------------------

        /// <summary>MuQ.Properties.Settings.Default (internal to the plug-in).</summary>
        static ApplicationSettingsBase Settings =>
            (ApplicationSettingsBase)typeof(MuQ_Component).Assembly.GetType("MuQ.Properties.Settings")
                .GetProperty("Default").GetValue(null);

        static string ResponseMessage(MuQ_Component c) =>
            (string)typeof(MuQ_Component).GetField("ResponseMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);

        /// <summary>Puts a setting back, saving only when it changed (every test process shares the file).</summary>
        static void Restore(string name, object value)
        {
            if (Equals(Settings[name], value)) return;
            Settings[name] = value;
            Settings.Save();
        }

        static byte StoredAccessCode => (byte)Settings["mode"];

        /// <summary>
        /// Runs ask, then waits (bounded) for the request to fail, pumping the thread's messages as
        /// the host's UI thread does (a menu installs the Windows Forms context, which the request's
        /// continuations are posted to); asks again if another request held it.
        /// </summary>
        static void AskUntilFailed(MuQ_Component c, Action ask)
        {
            for (var tries = 0; tries < 4 && ResponseMessage(c) != "Failed!"; tries++)
            {
                ask();
                var clock = Stopwatch.StartNew();
                while (ResponseMessage(c) != "Failed!" && clock.ElapsedMilliseconds < 8000)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
            Assert.Equal("Failed!", ResponseMessage(c));
        }

        static ToolStripItem MenuItem(GH_DocumentObject obj, string text)
        {
            var menu = new ContextMenuStrip();
            obj.AppendMenuItems(menu);
            return menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        /// <summary>Renders the object at the zoom; returns a reader of the colour at a canvas point.</summary>
        static Func<float, float, Color> Render(IGH_DocumentObject obj, float zoom, string png, bool selected = false)
        {
            var canvas = new GH_Canvas(obj.OnPingDocument() ?? new GH_Document());
            canvas.Viewport.Zoom = zoom;
            obj.Attributes.Selected = selected;
            var bmp = canvas.RenderObject(obj);
            bmp.Save("/tmp/" + png);
            var b = GH_Canvas.ObjectBounds(obj);
            return (x, y) => bmp.GetPixel((int)((x - b.X + 20) * zoom), (int)((y - b.Y + 20) * zoom));
        }

        static bool Near(Color c, Color want, int tol = 12) =>
            Math.Abs(c.R - want.R) <= tol && Math.Abs(c.G - want.G) <= tol && Math.Abs(c.B - want.B) <= tol;

        /// <summary>How many pixels of the canvas rectangle satisfy the test.</summary>
        static int Count(Func<float, float, Color> px, RectangleF r, Func<Color, bool> test)
        {
            var n = 0;
            for (var x = r.Left; x < r.Right; x += 0.5f)
                for (var y = r.Top; y < r.Bottom; y += 0.5f)
                    if (test(px(x, y))) n++;
            return n;
        }

        static readonly Color Background = new GH_Canvas().BackColor;

        // ---- jobs -----------------------------------------------------------------------------

        [Fact]
        public void AuthInfoResetAsksTheServerAndReportsTheFailure()
        {
            var tok = Settings["tok"];
            try
            {
                var c = Host.Place<MuqAuthInfo>(true);
                AskUntilFailed(c, () => Host.Solve(c));
                ((IGH_PersistentParam)c.Params.Input[0]).SetPersistentData(false);
                Host.Solve(c);
                var report = Host.Values<string>(c, 0);
                Assert.Equal(new[] { "Auth: 0", "bonus: 0", "id: " + Settings["id"], "Message: Failed!" }, report.Take(4));
                Assert.StartsWith("Response: ", report[4]);
                Assert.True(report[4].Length > "Response: ".Length);
                Assert.Equal("Machine: " + MelriTo.MacAdaptor.Create().SafeValue, report[5]);
                Assert.Equal(0, StoredAccessCode);
            }
            finally { Restore("tok", tok); }
        }

        [Fact]
        public void SyncedInfoRequestFailsAsAnErrorAndATrueInputSkipsIt()
        {
            var asked = Host.Solve(Host.Place<GallaVan.SyncedFo>(false));
            Assert.Equal(GH_RuntimeMessageLevel.Error, asked.RuntimeMessageLevel);
            Assert.StartsWith("Solution exception:", asked.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.Empty(Host.Out(asked, 0));

            var skipped = Host.Solve(Host.Place<GallaVan.SyncedFo>(true));
            Assert.Equal(GH_RuntimeMessageLevel.Blank, skipped.RuntimeMessageLevel);
            Assert.Empty(Host.Out(skipped, 0));
        }

        [Fact]
        public void InfoIconsDrawTheThreeLayersAndIconResetRedrawsThem()
        {
            foreach (var c in new MuQ_Component[] { Host.Place<MuqAuthInfo>(), Host.Place<GallaVan.SyncedFo>() })
            {
                var icon = c.Icon_24x24;
                Assert.Same(icon, c.Icon_24x24);
                // Behind the gate every layer is No: faint line, light grey control dot, grey feature dot.
                foreach (var x in new[] { 4, 12, 20 })
                {
                    Assert.Equal(Color.LightGray.ToArgb(), icon.GetPixel(x, 6).ToArgb());
                    Assert.Equal(Color.Gray.ToArgb(), icon.GetPixel(x, 18).ToArgb());
                    Assert.InRange(icon.GetPixel(x, 12).A, 40, 60);
                    Assert.Equal(0, icon.GetPixel(x - 4, 12).A);
                }
                MenuItem(c, "Icon Reset").PerformClick();
                Assert.NotSame(icon, c.Icon_24x24);
            }
        }

        [Fact]
        public void ResetMenuAndCapsuleDoubleClickAskAgainAndAccessStaysNo()
        {
            var tok = Settings["tok"];
            try
            {
                var topology = new GH_Structure<GH_Integer>();
                topology.Append(new GH_Integer(1), new GH_Path(0));
                topology.Append(new GH_Integer(0), new GH_Path(1));
                var c = Host.Place<M_FromTopology>(new[] { new Point3d(0, 0, 0), new Point3d(0, 0, 1) }, topology);
                AskUntilFailed(c, () => MenuItem(c, "Reset!").PerformClick());
                // Solved as the document does, the gate still clears the output.
                Host.Solve(c);
                Assert.Equal(AuthAccess.No, c.Access);
                Assert.Equal(GH_RuntimeMessageLevel.Blank, c.RuntimeMessageLevel);
                Assert.Empty(Host.Out(c, 0));

                var q = Host.Place<T_GhoseFromLine>();
                q.Attributes = new MuQ_Att1(q);
                var canvas = new GH_Canvas(q.OnPingDocument());
                AskUntilFailed(q, () => canvas.SendMouseDoubleClick(new GH_CanvasMouseEvent(PointF.Empty, MouseButtons.Left, 2)));
                Assert.Equal(0, StoredAccessCode);
            }
            finally { Restore("tok", tok); }
        }

        [Fact]
        public void QauseUnregisterClearsTheStoredTokenAndTokenStoresANewOne()
        {
            var s = Settings;
            var tok = s["tok"];
            try
            {
                var q = Host.Place<T_GhoseFromLine>(new Line(0, 0, 0, 0, 0, 1));
                MenuItem(q, "Unregister !").PerformClick();
                s.Reload();
                Assert.Equal(0, s["tok"]);
                // The handler asked for a new solution: Qause solved behind the gate and warned.
                Assert.Equal("You have not been authorized for this layer!", q.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());

                // Below 4443 Token makes and saves a new one; from 4443 up it keeps the stored one.
                var made = MuQ_Component.Token();
                Assert.InRange(made, 4444, 444443);
                s.Reload();
                Assert.Equal(made, s["tok"]);
                s["tok"] = 4443;
                Assert.Equal(4443, MuQ_Component.Token());
                s["tok"] = 4442;
                Assert.NotEqual(4442, MuQ_Component.Token());
            }
            finally { Restore("tok", tok); }
        }

        [Fact]
        public void FailedInjectionsStackUnlessConfirmingAndUnregisterReportsTheFailure()
        {
            var s = Settings;
            var stack = s["Stack"];
            var tok = s["tok"];
            try
            {
                s["Stack"] = "";
                var c = Host.Place<M_FromTopology>();
                Task Inject(string data, bool confirm) => (Task)Host.Call(c, "Inject", data, confirm);
                Assert.True(Inject("a", false).Wait(20000));
                Assert.True(Inject("b", false).Wait(20000));
                Assert.True(Inject("c", true).Wait(20000));
                s.Reload();
                Assert.Equal("a|b", s["Stack"]);

                // Unregister posts; the failure text becomes the message and the document solves again.
                Assert.Equal("U", Host.Call(c, "Unregister"));
                var clock = Stopwatch.StartNew();
                while (c.Message == null && clock.ElapsedMilliseconds < 20000) Thread.Sleep(20);
                Assert.False(string.IsNullOrEmpty(c.Message));
                Assert.True(c.OnPingDocument().SolutionCount == 1 || c.OnPingDocument().SolutionPending);
            }
            finally { Restore("Stack", stack); Restore("tok", tok); }
        }

        // ---- the rules the gate rests on ----------------------------------------------------------

        [Theory]
        [InlineData(0, AuthAccess.No, AuthAccess.No, AuthAccess.No)]
        [InlineData(7, AuthAccess.Full, AuthAccess.Control, AuthAccess.No)]
        [InlineData(38, AuthAccess.Inject, AuthAccess.Control, AuthAccess.Inject)]
        [InlineData(48, AuthAccess.No, AuthAccess.No, AuthAccess.Full)]
        [InlineData(192, AuthAccess.No, AuthAccess.No, AuthAccess.No)]
        [InlineData(255, AuthAccess.Full, AuthAccess.Full, AuthAccess.Full)]
        public void AccessCodeReadsTwoBitsALayer(byte code, AuthAccess a, AuthAccess b, AuthAccess c)
        {
            var auth = new AuthHelper(code);
            Assert.Equal(new[] { a, b, c }, auth.GetAccesses);
            Assert.Equal(new[] { a, b, c }, new[] { auth.A, auth.B, auth.C }.Select(l => l.Access).ToArray());
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal((code >> 2 * i & 1) == 1, auth[i].Control);
                Assert.Equal((code >> 2 * i & 2) == 2, auth[i].Feature);
                Assert.Same(auth[i], auth[i + 3]);
            }
        }

        [Fact]
        public void BehindTheGateHiddenAndSecureLayersAreHiddenAndRegistryLayersHaveNoAccess()
        {
            Assert.Equal(GH_Exposure.hidden, new ToJSON().Exposure);
            Assert.Equal(GH_Exposure.hidden, new FromJSON().Exposure);
            Assert.Equal(GH_Exposure.hidden, new MuqAuthInfo().Exposure);
            Assert.Equal(GH_Exposure.hidden, new GallaVan.SyncedFo().Exposure);
            MuQ_Registry_Component[] registry = { new M_FromTopology(), new Patch_FromMuQ(), new F_UnrolledPatch() };
            Assert.Equal(new[] { GH_Exposure.primary, GH_Exposure.secondary, GH_Exposure.quinary }, registry.Select(r => r.Exposure).ToArray());
            Assert.Equal(new[] { 0, 1, 2 }, registry.Select(r => r.CLayer).ToArray());
            Assert.All(registry, r => Assert.Equal(AuthAccess.No, r.Access));
            Assert.All(registry, r => Assert.False(r.IsController));
        }

        // ---- canvas ---------------------------------------------------------------------------

        [Fact]
        public void CapsuleLaysOutGripsAndRendersNamesTitleAndMessage()
        {
            var c = Host.Place<M_FromTopology>();
            var att = new MuQ_Att1(c);
            c.Attributes = att;
            c.Message = "From PP";
            c.Logo = new Bitmap(24, 24);
            using (var g = Graphics.FromImage(c.Logo)) g.Clear(Color.Red);
            var px = Render(c, 2, "muq_att1.png");
            // (3 inputs + 1) × 12 + 2 × 5 high, 120 wide, centred on the pivot (0,0).
            Assert.Equal(new RectangleF(-60, -29, 120, 58), att.Bounds);
            // Input pivots on the left edge one gap (48 / 4) apart, grips 30 × 12 sticking 7 out.
            Assert.Equal(new[] { -12f, 0f, 12f }, c.Params.Input.Select(p => p.Attributes.Pivot.Y));
            Assert.All(c.Params.Input, p => Assert.Equal(-60f, p.Attributes.Pivot.X));
            Assert.Equal(new RectangleF(-67, -18, 30, 12), c.Params.Input[0].Attributes.Bounds);
            // The one output pivot on the right edge, halfway down (48 / 2); its grip 23 in, 7 out.
            Assert.Equal(new PointF(60, 0), c.Params.Output[0].Attributes.Pivot);
            Assert.Equal(new RectangleF(37, -6, 30, 12), c.Params.Output[0].Attributes.Bounds);

            Assert.True(Near(px(-50, 25), Color.Gray, 2));           // capsule fill
            Assert.True(Near(px(-62, -12), Color.Gray, 2));          // an input grip tab outside the edge
            Assert.True(Near(px(-70, -12), Background, 2));          // beyond the tab
            Assert.True(Near(px(-58, -33), Background, 2) && Near(px(-50, 33), Background, 2));
            // Input names light grey right of their grips, the output name left of its grip.
            Assert.True(Count(px, new RectangleF(-57, -17, 30, 10), p => p.R > 170) > 5);
            Assert.True(Count(px, new RectangleF(30, -5, 27, 10), p => p.R > 170) > 5);
            // The logo 50 wide in the middle, the name above in dim grey, the message below.
            Assert.True(Near(px(-20, 20), Color.Red, 2) && Near(px(20, -20), Color.Red, 2) && Near(px(-28, 20), Color.Gray, 2));
            Assert.True(Count(px, new RectangleF(-40, -38, 80, 8), p => p.R < 150) > 5);
            Assert.True(Count(px, new RectangleF(-30, 30, 60, 8), p => p.R < 150) > 5);
        }

        [Fact]
        public void CapsuleRibsAndRightTextKeepToTheirSide()
        {
            var c = Host.Place<M_FromTopology>();
            var att = new MuQ_Att1(c);
            c.Attributes = att;
            att.ExpireLayout();
            att.PerformLayout();
            var b = att.Bounds;
            Assert.Equal(new RectangleF(b.X, b.Top, b.Width, 5), att.TopRib(5));
            Assert.Equal(new RectangleF(b.X, b.Bottom - 5, b.Width, 5), att.BottomRib(5));
            // Text right-aligned in a rectangle ends inside it, a square of its height short of
            // its right edge.
            using (var bmp = new Bitmap(200, 40))
            {
                using (var g = Graphics.FromImage(bmp)) att.DrawTextRight(g, "MMM", new RectangleF(100, 0, 100, 40), 0);
                var xs = Enumerable.Range(0, 200).Where(x => Enumerable.Range(0, 40).Any(y => bmp.GetPixel(x, y).A > 0)).ToList();
                Assert.NotEmpty(xs);
                Assert.InRange(xs.Min(), 100, 160);
                Assert.InRange(xs.Max(), 100, 160);
            }
        }

        [Fact]
        public void CapsuleStatesSelectedLockedHiddenAndZoomedOut()
        {
            var c = Host.Place<T_GhoseFromLine>();
            c.Attributes = new MuQ_Att1(c);
            Assert.True(Near(Render(c, 1, "muq_sel.png", selected: true)(-50, 0), Color.CadetBlue, 2));

            c.Locked = true;
            var locked = Render(c, 2, "muq_locked.png");
            Assert.True(Near(locked(0, 0), Color.DarkRed, 30));       // the red diagonal
            Assert.True(locked(-50, 10).R < 115);                     // the dark overlay on grey
            c.Locked = false;
            c.Hidden = true;
            Assert.True(Render(c, 1, "muq_hidden.png")(-50, 10).R > 135);
            c.Hidden = false;

            // Zoomed out: the plain fill only, no names.
            var far = Render(c, 0.5f, "muq_far.png");
            Assert.True(Near(far(-50, 0), Color.Gray, 2));
            Assert.Equal(0, Count(far, new RectangleF(-55, -10, 30, 20), p => p.R > 170));

            // MuQ_Att2 lays out the same and draws a plain grey capsule.
            var d = Host.Place<T_GhoseFromLine>();
            d.Attributes = new MuQ_Att2(d);
            var plain = Render(d, 1, "muq_att2.png");
            Assert.Equal(new RectangleF(-60, -23, 120, 46), d.Attributes.Bounds);
            Assert.Equal(0, Count(plain, new RectangleF(-55, -18, 110, 36), p => !Near(p, Color.Gray, 2)));
        }

        [Theory]
        [InlineData(typeof(M_FromTopology))]
        [InlineData(typeof(Patch_FromMuQ))]
        [InlineData(typeof(F_UnrolledPatch))]
        public void RegistryCapsuleDrawsItsLayerDotsAndNoCommitStripBehindTheGate(Type type)
        {
            var c = (MuQ_Registry_Component)Activator.CreateInstance(type);
            new GH_Document().AddObject(c, false);
            var px = Render(c, 4, "attbutt_" + type.Name + ".png");
            var att = (AttButt)c.Attributes;
            Assert.Equal(Rectangle.Empty, att.ButtonBounds);
            Assert.Equal(c.Params.Input[0].Attributes.Bounds.Top - 3, att.Bounds.Top);
            // One black dot a layer on the bottom edge, 7 apart from 10 in; the next place is empty.
            var b = att.Bounds;
            for (var i = 0; i <= c.CLayer; i++) Assert.True(Near(px(b.X + 10 + 7 * i, b.Bottom + 2), Color.Black, 30));
            Assert.True(Near(px(b.X + 10 + 7 * (c.CLayer + 1), b.Bottom + 2), Background, 2));
        }

        [Fact]
        public void CommitButtonPressActivatesUntilReleaseAndTheBodyIgnoresPresses()
        {
            var c = Host.Place<M_FromTopology>();
            var att = (AttButt)c.Attributes;
            var canvas = new GH_Canvas(c.OnPingDocument());
            canvas.PickAttributes(PointF.Empty);
            var top = new PointF(0, att.Bounds.Top + 2);
            // No strip: a press on the body is ignored.
            Assert.Equal(GH_ObjectResponse.Ignore, canvas.SendMouseDown(new GH_CanvasMouseEvent(top, MouseButtons.Left)));
            Assert.False(c.Activated);

            // Where a controller's strip puts the button, a left press activates until the release.
            // The presses go straight to the attributes: laid out again behind the gate, they have
            // no strip.
            att.ButtonBounds = Rectangle.Round(new RectangleF(att.Bounds.X, att.Bounds.Top, att.Bounds.Width, 8));
            Assert.Equal(GH_ObjectResponse.Ignore, att.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(top, MouseButtons.Right)));
            Assert.False(c.Activated);
            Assert.Equal(GH_ObjectResponse.Capture, att.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(top, MouseButtons.Left)));
            Assert.True(c.Activated);
            Assert.Equal(GH_ObjectResponse.Release, att.RespondToMouseUp(canvas, new GH_CanvasMouseEvent(new PointF(500, 500), MouseButtons.Left)));
            Assert.False(c.Activated);
            Assert.Equal(2, canvas.RefreshCount);
        }
    }
}
