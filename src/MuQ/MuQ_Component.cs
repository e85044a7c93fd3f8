/*
 * Base class for the plugin's components. It sets the icon and ribbon exposure and runs the shared
 * licence handshake with the server. State lives in statics shared by every instance and in
 * persisted settings: the token, mode, id, pending burn count and stacked inject data. EnsureAuth
 * starts one background request per session. authRequest then updates the stored id, auth code and
 * bonus from the reply, flushes any queued burn and inject calls, and re-solves the component.
 */
using MelriTo;
using Grasshopper.Kernel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GallaVan.Properties;

namespace MuQ
{
    public abstract class MuQ_Component : GH_Component
    {

        /// <summary>
        /// Indexed with sub % 7, so for example sub 8 selects primary and sub 0 hides the
        /// component.
        /// </summary>
        private static readonly GH_Exposure[] Exposures =
        new GH_Exposure[]
        {
            GH_Exposure.hidden,
            GH_Exposure.primary,
            GH_Exposure.secondary,
            GH_Exposure.tertiary,
            GH_Exposure.quarternary,
            GH_Exposure.quinary,
            GH_Exposure.senary
        };
        /// <summary>
        /// Static, so every component sees the third field of the latest "ok" reply.
        /// </summary>
        public static int Bonus = 0;
        /// <summary>
        /// True only while the unregister callback re-solves, so a solve started from that callback
        /// does not post again.
        /// </summary>
        protected bool bin = false;
        private static readonly Random rnd = new Random();
        public Bitmap Logo;

        private static readonly string BASEURL = "https://muq-licensing.example/";
        private static AuthHelper _auth = null;
        /// <summary>
        /// Initializes a new instance of the MuQ_Component class.
        /// </summary>
        public MuQ_Component(string name, string nickname, string decription, int sub, System.Drawing.Bitmap logo) : base(name, nickname, decription, Resources.MuQ, Resources.MuQ)
        {
            Logo = logo;
            Icon = (logo != null) ? ResizeImage() : null;

            Exposure = Exposures[sub % 7];

        }
        public override GH_Exposure Exposure { get; }
        protected override System.Drawing.Bitmap Icon { get; }
        protected void AuthWarn()
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "You have not been authorized for this layer!");
        }
        /// <summary>
        /// Returns the persisted token once one of at least 4443 is stored. Otherwise it draws a
        /// new value from 4444 to 444443 (the upper bound of Random.Next is exclusive) and saves
        /// it, so it stays stable across sessions.
        /// </summary>
        public static int Token()
        {
            int ret = Properties.Settings.Default.tok;
            if (ret >= 4443) return ret;
            ret = rnd.Next(4444, 444444);
            Properties.Settings.Default.tok = ret;
            Properties.Settings.Default.Save();
            return ret;
        }
        public static MacAdaptor Mac
        {
            get { return MacAdaptor.Create(); }
        }
        protected string ResponseMessage;
        protected string Response;
        /// <summary>
        /// After this, the next EnsureAuth call sends a fresh request.
        /// </summary>
        public void ExpireAuth() => requestedflag = false;
        /// <summary>
        /// Resets the machine value and requests again without awaiting. This skips requestedflag
        /// but is still blocked while another request is in flight.
        /// </summary>
        public void ResetAuth()
        {
            Mac.Reset();
            authRequest();

        }
        protected void Show(string s)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, s);

        }
        /// <summary>
        /// Both are static: only one request may run at a time across all components, and only one
        /// is started per session until ExpireAuth.
        /// </summary>
        private static bool processingflag = false;
        private static bool requestedflag = false;
        /// <summary>
        /// The stored token is sent only on the session's first request. Later requests send 0
        /// because unvirginflag is then set.
        /// </summary>
        private async Task authRequest()
        {
            if (processingflag) return;
            processingflag = true;
            int tt = (unvirginflag) ? 0 : Token();

            var r = await WebRequestAsync($"auth/{Mac.SafeValue}/{tt}");
            Response = r.Response;
            // On a transport failure, the processing flag is released and the component is marked
            // expired without recomputing, so the handshake code after this point is skipped.
            if (!r.IsSuccess)
            {
                ResponseMessage = "Failed!";
                processingflag = false;
                ExpireSolution(false);
                return;
            }
            // Released before the reply is handled, so another request may start while the
            // registration dialog below is awaited.
            processingflag = false;
            var re = new JsonParser(r.Response).toResponse();
            // With a null reply, re?.res is null, so no case matches and the flushing below still
            // runs.
            if (re == null) ResponseMessage = "Couldn't successfully connect!";
            switch (re?.res)
            {
                case "emt":
                    var reg = await authRegister();
                    var res = new JsonParser(reg).toResponse();
                    if (res.res == "ok")
                    {
                        ID = int.Parse(res.data);
                        ResponseMessage = "Now you are on a waiting line";
                    }
                    else
                    {

                        ResponseMessage = "Couldn't register!";
                    }
                    break;
                case "err":
                    ResponseMessage = re.data;
                    break;
                case "ok":
                    // The reply holds "id;code;bonus". For example, "12;3;40" stores ID 12, auth
                    // code 3 and bonus 40. The icon cache is cleared so icons reflect the new
                    // code.
                    var data = re.data.Split(';').Select(int.Parse).ToArray();
                    if (data[1] != AuthCode) AuthCode = (byte)data[1];
                    DestroyIconCache();
                    Bonus = data[2];
                    if (data[0] != ID) ID = data[0];
                    ResponseMessage = "Do with " + Bonus.ToString();
                    break;
                case "tok":
                    ResponseMessage = "Tokenize";
                    Unregister();
                    break;
            }
            // Queued burn counts and stacked inject data are resent after every handshake, without
            // awaiting.
            var br = Properties.Settings.Default.burn;
            var vs = Properties.Settings.Default.Stack;
            if (br > 0) _ = Burn(br);
            if (vs != "") _ = Inject(vs, true);
            unvirginflag = true;
            ExpireSolution(true);
        }
        private static bool unvirginflag = false;
        /// <summary>
        /// Asks for a name in a modal dialog. Cancelling returns null without posting. Otherwise
        /// the name, machine value and token are posted.
        /// </summary>
        public static async Task<string> authRegister()
        {
            var dialog = new DialogPanel("Registering", "Please input your name:");
            string name = dialog.ShowModal();
            if (name == null) return null;

            return await HttpHelper.PostAsync(BASEURL + "register", new Dictionary<string, string> { { "name", name }, { "machine", Mac.SafeValue }, { "token", Token().ToString() } });

        }

        /// <summary>
        /// Turns any exception into a failed Ures that carries the message, so callers check
        /// IsSuccess instead of catching.
        /// </summary>
        private static async Task<Ures> WebRequestAsync(string ext)
        {

            try
            {
                string json = await HttpHelper.GetAsync(BASEURL + ext);
                return new Ures(true, json);
            }
            catch (Exception ex)
            {
                return new Ures(false, ex.Message);
            }
        }
        private static async Task<Ures> WebRequestAsync(string ext, Dictionary<string, string> data)
        {

            try
            {
                string json = await HttpHelper.PostAsync(BASEURL + ext, data);
                return new Ures(true, json);
            }
            catch (Exception ex)
            {
                return new Ures(false, ex.Message);
            }
        }
        protected static AuthHelper Auth
        {
            // Built lazily from the persisted mode. The AuthCode setter replaces it.
            get { return _auth ?? (_auth = new AuthHelper(Properties.Settings.Default.mode)); }
        }
        protected static byte AuthCode
        {
            get { return Properties.Settings.Default.mode; }
            // Saves settings only when the value changes, but always rebuilds the cached
            // AuthHelper.
            set
            {
                if (Properties.Settings.Default.mode != value)
                {
                    Properties.Settings.Default.mode = value;
                    Properties.Settings.Default.Save();
                }
                _auth = new AuthHelper(value);
            }
        }
        protected int ID
        {
            get { return Properties.Settings.Default.id; }
            set
            {
                Properties.Settings.Default.id = value;
                Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Any exception or non-"ok" reply adds one to the persisted burn counter, which
        /// authRequest later sends through Burn(n).
        /// </summary>
        protected async Task Burn()
        {
            var s = Properties.Settings.Default;
            var d = new Dictionary<string, string>()
            {
                {"user", s.id.ToString() },
            };
            try
            {

                var res = await WebRequestAsync("burn", d);
                var r = new JsonParser(res.Response).toResponse();
                if (r.res != "ok") throw new Exception();
            }
            catch (Exception)
            {
                s.burn++;
                s.Save();
            }
        }
        /// <summary>
        /// Clears the counter only after a confirmed "ok". Any other outcome keeps it for the next
        /// handshake.
        /// </summary>
        protected async Task Burn(int n)
        {
            var s = Properties.Settings.Default;
            var d = new Dictionary<string, string>()
            {
                {"user", s.id.ToString() },
            };

            try
            {
                var res = await WebRequestAsync($"burn/{n}", d);
                if (res.IsSuccess)
                {
                    var r = new JsonParser(res.Response).toResponse();
                    if (r.res == "ok")
                    {
                        s.burn = 0;
                        s.Save();
                    }
                }

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// An "ok" reply clears the whole stack. On an exception without confirm, data is appended
        /// with a "|" separator, so "a" plus a failed "b" gives "a|b". With confirm, used when
        /// resending the stack, nothing is appended and entries are not duplicated.
        /// </summary>
        protected async Task Inject(string data, bool confirm)
        {
            var s = Properties.Settings.Default;
            var d = new Dictionary<string, string>()
            {
                {"user", s.id.ToString() },
                {"products", data },
            };
            try
            {
                var res = await WebRequestAsync($"inject", d);
                var r = new JsonParser(res.Response).toResponse();
                if (r.res == "ok")
                {
                    s.Stack = "";
                    s.Save();
                }

            }
            catch (Exception)
            {
                if (confirm) return;
                if (s.Stack == "") s.Stack = data;
                else s.Stack += "|" + data;
                s.Save();
            }

        }
        /// <summary>
        /// Starts the request without awaiting, and only on the first call until ExpireAuth.
        /// </summary>
        protected void EnsureAuth()
        {
            if (requestedflag) return;
            requestedflag = true;
            authRequest();
        }
        protected string Unregister()
        {
            Show("Unregistering");
            var data = new Dictionary<string, string>();
            data.Add("machine", Mac.SafeValue);
            data.Add("token", Token().ToString());
            // The callback shows the server text as Message and re-solves with bin set, so a solve
            // started there skips this post.
            if (!bin) HttpHelper.Post(BASEURL + "unregister", data, (s, w) =>
             {
                 Message = w;
                 bin = true;
                 ExpireSolution(true);
                 bin = false;
             });
            return "U";
        }
        public System.Drawing.Bitmap ResizeImage()
        {
            // Needs Logo to be set, and always produces a 24 by 24 copy.
            return new System.Drawing.Bitmap(Logo, new Size(24, 24));
        }
    }
}
