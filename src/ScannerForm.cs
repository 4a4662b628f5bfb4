/*
 * Scans the PC's hardware and shows the result as an animated dashboard that is painted by hand
 * onto one Canvas and scaled by DPI. The constructor builds the controls and starts a 16 ms timer.
 * On Shown it either replays fixed demo data or runs Scanner.Run on a worker thread, whose step
 * keys come back through Progress<string> to move the checklist. The finished ScanReport becomes a
 * text report and is uploaded at once for a browser session; otherwise it waits until the primary
 * button uploads it and opens the result page. The State value decides which buttons LayoutButtons
 * shows and which Paint method draws the body, and Tick advances every animation value and
 * repaints only while something moves.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalreNex
{
  public class ScannerForm : Form
  {
    /// <summary>
    /// Scanning and Sending count as working, so Tick repaints on every frame while in them; only
    /// Done drives the score gauge, the particle burst and the self-close countdown.
    /// </summary>
    enum State { Scanning, Ready, Sending, Done, Error }

    /// <summary>
    /// Starts in Scanning so the progress view is already on screen when Shown launches the scan.
    /// </summary>
    State _state = State.Scanning;
    /// <summary>
    /// Eased toward the fraction of steps reached; PaintProgress draws this value, never the raw
    /// step.
    /// </summary>
    float _bar;                 // smoothed progress of the current step
    /// <summary>
    /// Drives the eased score, the part bars and the FPS numbers in PaintDone; SendAsync resets it
    /// to 0 so each upload animates again from empty.
    /// </summary>
    float _gauge;               // 0..1 score build-up animation
    /// <summary>
    /// Resolved once per process when the type is first used, by checking the installed font
    /// families in order and falling back to Segoe UI.
    /// </summary>
    static readonly string DisplayFamily =
      FontFamily.Families.Any(x => x.Name == "Bahnschrift SemiBold") ? "Bahnschrift SemiBold" :
      FontFamily.Families.Any(x => x.Name == "Bahnschrift") ? "Bahnschrift" : "Segoe UI";
    /// <summary>
    /// Only the Segoe UI fallback is made bold; the other two families are used at regular style.
    /// </summary>
    static Font DisplayFont(float size) => new Font(DisplayFamily, size,
      DisplayFamily == "Segoe UI" ? FontStyle.Bold : FontStyle.Regular);

    /// <summary>
    /// Window attributes can only be set once the native handle exists, which is why this runs in
    /// OnHandleCreated and not in the constructor.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      // Any exception, for example when dwmapi.dll can't be loaded, is swallowed, so the window
      // still opens with its default frame.
      try
      {
        int dark = 1;                       // dark title bar matching the site
        // Attribute 20 is tried first; the same value goes to attribute 19 only when that first
        // call returns a nonzero HRESULT.
        if (DwmSetWindowAttribute(Handle, 20, ref dark, 4) != 0)
          DwmSetWindowAttribute(Handle, 19, ref dark, 4);
        // A COLORREF holds red in the low byte and blue in the third byte, so the hex literals
        // read backwards from RGB; the results of these two calls are not checked.
        int caption = 0x100C0A;             // 0x00BBGGRR
        DwmSetWindowAttribute(Handle, 35, ref caption, 4);  // caption colour
        int text = 0x372923;                // window title colour
        DwmSetWindowAttribute(Handle, 34, ref text, 4);
      }
      catch { }
    }

    /// <summary>
    /// val is passed by reference and size is 4, the byte size of the int being sent.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int val, int size);
    /// <summary>
    /// Text shown by PaintError; StartScan adds the exception message to a fixed sentence,
    /// SendAsync uses the message alone.
    /// </summary>
    string _error;
    /// <summary>
    /// Upload response: score points, tier, the percentile in Better, part scores, FPS rows and
    /// tips; null until an upload or the demo fills it.
    /// </summary>
    UploadResult _up;
    ScanReport _result;
    /// <summary>
    /// Decides the flow: with a session the result is uploaded as soon as the scan ends; without
    /// one it stops at Ready and later gets a new session from Api.CreateSession.
    /// </summary>
    readonly string _session;       // session code from the browser (null = direct run)
    readonly string _demo;          // scan | ready | error | done (for development)
    /// <summary>
    /// A file path; RunDemo renders one frame into it as a PNG and then closes the form.
    /// </summary>
    readonly string _shot;          // if set, save one frame as PNG and exit
    /// <summary>
    /// Set after a successful upload; in Done, OnPrimary opens it rather than uploading again.
    /// </summary>
    string _resultUrl;
    /// <summary>
    /// True while the text report is shown; it switches the painted body to a heading and the
    /// buttons to Copy, Copy JSON and Back.
    /// </summary>
    bool _details;

    readonly Canvas _canvas;
    /// <summary>
    /// _primary changes role by state: See my report, Try again, or Back in the details view.
    /// </summary>
    readonly RmsButton _primary, _secondary, _copyText, _copyJson;
    readonly TextBox _detailsBox;
    readonly System.Windows.Forms.Timer _timer;
    /// <summary>
    /// Runs from -1, before any report, to Steps.Keys.Length once every step is done; PaintProgress
    /// clamps it before using it as an index.
    /// </summary>
    int _step = -1;                 // index of the step currently being worked on
    /// <summary>
    /// Also converts milliseconds to frames for _closeIn, e.g. 9000 / 16 = 562 frames in integer
    /// division.
    /// </summary>
    const int TickMs = 16;          // ~60 FPS
    /// <summary>
    /// Advances 0.03 per tick and wraps at 1, so one pulse of the active step lasts about 34 ticks,
    /// just over half a second.
    /// </summary>
    float _pulse;              // spinner phase
    /// <summary>
    /// Four degrees per tick gives one full turn every 90 ticks, about 1.4 s.
    /// </summary>
    float _spin;               // outer decoration rotation
    /// <summary>
    /// Set once and never cleared, so at most one burst is spawned per window.
    /// </summary>
    bool _burstDone;
    /// <summary>
    /// Each particle is six floats: position x and y, velocity x and y, remaining life in frames,
    /// and a radius that is multiplied by S when drawn.
    /// </summary>
    readonly List<float[]> _burst = new List<float[]>();   // x,y,vx,vy,life,size
    static readonly Random Rnd = new Random();
    /// <summary>
    /// -1 means no countdown; any positive value is decremented in Tick, and the window closes when
    /// it reaches zero.
    /// </summary>
    int _closeIn = -1;              // frames until the window closes itself
    // Geometry is computed in real pixels from this one factor.
    float S = 1f;

    /// <summary>
    /// All fonts are built once as fields and shared by every paint pass; their sizes are given in
    /// points.
    /// </summary>
    readonly Font _fTitle = DisplayFont(24), _fH = DisplayFont(17), _fBody = new Font("Segoe UI", 10.5f);
    readonly Font _fSmall = new Font("Segoe UI", 9f), _fLabel = new Font("Segoe UI", 8.5f, FontStyle.Bold);
    readonly Font _fScore = DisplayFont(40), _fBrand = DisplayFont(16), _fStep = new Font("Segoe UI", 10.5f), _fStepOn = new Font("Segoe UI", 10.5f, FontStyle.Bold);
    readonly Font _fTipT = new Font("Segoe UI", 10, FontStyle.Bold), _fNum = new Font("Segoe UI", 9, FontStyle.Bold);
    readonly Font _fRing = DisplayFont(46), _fDet = new Font("Segoe UI", 8.5f), _fTier = DisplayFont(11);
    readonly Font _fFps = DisplayFont(20);
    readonly Font _fTag = new Font("Segoe UI", 6.5f, FontStyle.Bold);

    /// <summary>
    /// session and demo choose between a live scan, a live scan tied to a browser session, or a
    /// replay of fixed data; shot additionally saves one frame and exits.
    /// </summary>
    public ScannerForm(string session, string demo = null, string shot = null)
    {
      _session = session;
      _demo = demo;
      _shot = shot;
      Text = "PelriVia Scanner";
      // With automatic scaling off, every size below is multiplied by S by hand.
      AutoScaleMode = AutoScaleMode.None;   // never scale from DPI 96; we do it manually
      // S is the horizontal DPI over 96 and never below 1, e.g. 144 DPI gives 1.5 and a design
      // width of 800 becomes 1200 real pixels.
      using (var g = CreateGraphics()) S = Math.Max(1f, g.DpiX / 96f);

      // Design size is in real pixels: at 200 % the window is physically twice as large.
      ClientSize = new Size((int)(800 * S), (int)(680 * S));
      // At S = 1.5 the window can't shrink below 1020 by 960 pixels.
      MinimumSize = new Size((int)(680 * S), (int)(640 * S));
      StartPosition = FormStartPosition.CenterScreen;
      BackColor = Ui.Bg;
      ForeColor = Ui.Ink;
      Font = new Font("Segoe UI", 10f);
      // The icon is read from the running executable; a failure leaves the default icon.
      try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

      // The canvas calls back into this form's Paint, so everything except the buttons and the
      // text box is drawn by that one method.
      _canvas = new Canvas { Dock = DockStyle.Fill, Painter = Paint };
      _primary = new RmsButton(Lang.T("Raporumu gör", "See my report"), true);
      _secondary = new RmsButton(Lang.T("Ayrıntılar", "Details"), false);
      _copyText = new RmsButton(Lang.T("Raporu kopyala", "Copy report"), false);
      _copyJson = new RmsButton(Lang.T("JSON kopyala", "Copy JSON"), false);
      // Hidden until ToggleDetails; it shows the text made by BuildText or, after a failed scan,
      // the full exception.
      _detailsBox = new TextBox
      {
        Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
        BorderStyle = BorderStyle.None, BackColor = Ui.Surface, ForeColor = Ui.Ink,
        Font = new Font("Consolas", 9.5f), Visible = false
      };

      // Buttons and the text box are children of the canvas so they sit on the painted surface;
      // their position and visibility come only from LayoutButtons.
      foreach (Control c in new Control[] { _primary, _secondary, _copyText, _copyJson, _detailsBox })
        _canvas.Controls.Add(c);
      Controls.Add(_canvas);

      // OnPrimary is awaited inside an async void handler; StartScan and SendAsync catch their own
      // exceptions.
      _primary.Click += async (s, e) => await OnPrimary();
      _secondary.Click += (s, e) => ToggleDetails();
      _copyText.Click += (s, e) => Copy(_detailsBox.Text, _copyText, Lang.T("Raporu kopyala", "Copy report"));
      // The JSON is serialized again on every click; with no result an empty string is copied,
      // which Copy turns into a single space.
      _copyJson.Click += (s, e) => Copy(_result == null ? "" : Json.Pretty(Json.Serialize(_result)), _copyJson, Lang.T("JSON kopyala", "Copy JSON"));
      // Every resize moves the buttons to the new bottom edge and resizes the details box.
      _canvas.Resize += (s, e) => LayoutButtons();

      // A Forms timer fires on the UI thread, so Tick can change fields and the canvas without
      // marshalling.
      _timer = new System.Windows.Forms.Timer { Interval = TickMs };
      _timer.Tick += (s, e) => Tick();
      _timer.Start();

      // In the initial Scanning state this hides all four buttons.
      LayoutButtons();
      // The work starts only after the window is visible, so the first progress frame is on screen
      // before the scan or demo begins.
      Shown += async (s, e) =>
      {
        if (_demo != null) await RunDemo();
        else await StartScan();
      };
    }

    async Task StartScan()
    {
      // Only browser runs notify the session that the scanner has opened.
      if (_session != null) Api.MarkOpened(_session);   // live indicator on the site
      // Progress<T> is created here on the UI thread and captures its synchronization context, so
      // this callback runs on the UI thread even though the scanner reports from a worker.
      var progress = new Progress<string>(k =>
      {
        // An unknown key gives -1 from IndexOf, which the checklist treats as no step reached;
        // "done" maps past the last index so every row counts as finished.
        int i = Array.IndexOf(Steps.Keys, k);
        _step = k == "done" ? Steps.Keys.Length : i;
        _canvas.Invalidate();
      });

      try
      {
        IProgress<string> ip = progress;
        // The scan runs on the thread pool; the await resumes on the UI thread, so the following
        // lines touch controls directly.
        _result = await Task.Run(() => Scanner.Run(k => ip.Report(k)));
        _detailsBox.Text = BuildText(_result);
        // Set again here in case no "done" key was reported, so the bar target reaches 1.
        _step = Steps.Keys.Length;

        // A browser run uploads at once without opening a browser; a direct run waits in Ready for
        // the user.
        if (_session != null)
          await SendAsync(_session, false);        // straight from the browser flow
        else
          SetState(State.Ready);
      }
      catch (Exception ex)
      {
        // When Scanner.Run throws, _result is still null here, so the Try again button in
        // OnPrimary starts a new scan rather than an upload.
        _error = Lang.T("Tarama sırasında bir hata oluştu.", "Something went wrong during the scan.")
          + Environment.NewLine + ex.Message;
        // The full exception with its stack goes into the details text for the Copy report button.
        _detailsBox.Text = ex.ToString();
        SetState(State.Error);
      }
    }

    /// <summary>
    /// Order matters: the details view comes first because the same button reads Back there, then
    /// Done opens the result page, then Ready or Error either rescans or uploads. In Scanning and
    /// Sending the button is hidden and nothing happens.
    /// </summary>
    async Task OnPrimary()
    {
      if (_details) { ToggleDetails(); return; }
      if (_state == State.Done && _resultUrl != null) { OpenUrl(_resultUrl); return; }
      if (_state == State.Ready || _state == State.Error)
      {
        if (_result == null)
        {
          // Back to the progress view with no step reached, so the bar starts from zero before the
          // new scan reports.
          SetState(State.Scanning);
          _step = -1;
          await StartScan();
        }
        else await SendAsync(_session, _session == null);   // a browser run resends to its session
      }
    }

    /// <summary>
    /// Moves to Sending, uploads the serialized report and moves to Done or Error; openBrowser is
    /// true only for direct runs, whose browser isn't already waiting for the result.
    /// </summary>
    async Task SendAsync(string session, bool openBrowser)
    {
      SetState(State.Sending);
      try
      {
        // A direct run has no session yet, so one is created just for this upload.
        if (session == null) session = await Api.CreateSession();
        _up = await Api.Upload(session, Json.Serialize(_result));
        _resultUrl = _up.Url;
        // Restarts the gauge so the score ring and bars animate from zero on every successful
        // upload.
        _gauge = 0;
        SetState(State.Done);

        // A direct run opens the result page itself; a browser run starts the countdown that shows
        // in the footer instead.
        if (openBrowser)
        {
          OpenUrl(_up.Url);
        }
        else
        {
          // Browser already switched to the result — close this window after 9 s
          // (20 s if there are recommendations to show).
          _closeIn = (_up.Tips.Count > 0 ? 20000 : 9000) / TickMs;
        }
      }
      catch (Exception ex)
      {
        // _result is kept, so Try again from OnPrimary retries the upload and not the scan.
        _error = ex.Message;
        SetState(State.Error);
      }
    }

    // Fixed demo data so a capture is always the same image; nothing is uploaded.
    async Task RunDemo()
    {
      // Scanner.Current is set as well because StepDetail reads it, not _result, when filling the
      // checklist details.
      _result = DemoReport();
      Scanner.Current = _result;
      _detailsBox.Text = BuildText(_result);

      // The scan demo stops partway with _step at 4 so the progress view is caught mid-scan; every
      // other demo walks to Steps.Keys.Length so all rows read as done.
      int steps = _demo == "scan" ? 4 : Steps.Keys.Length;
      // The loop is inclusive, so with 4 steps there are five frames, _step 0 to 4; a capture uses
      // 20 ms delays instead of 350 ms to finish quickly.
      for (int i = 0; i <= steps; i++)
      {
        _step = i;
        _canvas.Invalidate();
        await Task.Delay(_shot != null ? 20 : 350);
      }

      // The scan demo matches none of these branches and stays in Scanning.
      if (_demo == "ready") SetState(State.Ready);
      else if (_demo == "error")
      {
        _error = Lang.T("PelriVia’a bağlanılamadı. İnternet bağlantını kontrol edip tekrar dene.",
          "Couldn’t reach PelriVia. Check your internet connection and try again.");
        SetState(State.Error);
      }
      else if (_demo != "scan")
      {
        // Points 5789 is shown as 57.9 by PaintDone, and Better 63 gives the percentile line with
        // the suffix that TrAblative picks for 63.
        _up = new UploadResult { Points = 5789, Verified = true, Url = "https://pelrivia.example", Tier = "silver", Better = 63 };
        // Part scores are on a 0 to 100 scale; PaintDone multiplies them by 100 to pick colours on
        // the same scale as Points.
        foreach (var kv in new[] {
          new KeyValuePair<string,int>("gpu",41), new KeyValuePair<string,int>("cpu",74),
          new KeyValuePair<string,int>("ram",68), new KeyValuePair<string,int>("monitor",72),
          new KeyValuePair<string,int>("storage",96) }) _up.Parts.Add(kv);
        // Each FPS row is name, FPS as text and "1" for an installed game; an empty third field
        // means not installed.
        _up.Fps.Add(new[] { "Valorant", "312", "1" });
        _up.Fps.Add(new[] { "Counter-Strike 2", "176", "1" });
        _up.Fps.Add(new[] { "Fortnite", "94", "" });
        _up.Fps.Add(new[] { "Cyberpunk 2077", "46", "" });
        // Each tip is a title followed by a body line, drawn as one card per tip.
        _up.Tips.Add(new[] { Lang.T("Güç planını Yüksek performans yap", "Switch to the High performance power plan"),
          Lang.T("Ücretsiz: Denetim Masası → Güç Seçenekleri. İşlemci oyunda daha hızlı tepki verir.",
                 "Free: Control Panel → Power Options. The CPU responds faster in games.") });
        _up.Tips.Add(new[] { Lang.T("GPU zamanlamasını aç", "Turn on GPU scheduling"),
          Lang.T("Ücretsiz: Ayarlar → Ekran → Grafik, sonra yeniden başlat.",
                 "Free: Settings → Display → Graphics, then restart.") });
        _up.Tips.Add(new[] { Lang.T("Ekran kartı: RTX 5060 / RX 9060 XT", "Graphics card: RTX 5060 / RX 9060 XT"),
          Lang.T("En büyük fark bu. Skoruna +14,2 puan.", "The biggest difference. +14.2 points to your score.") });
        _resultUrl = _up.Url;
        SetState(State.Done);
      }

      // The capture waits 2.4 s, longer than the 80-tick gauge fill, so the score, bars and burst
      // are already in their final state.
      if (_shot != null)
      {
        // Let the score animation finish before capturing.
        await Task.Delay(2400);
        // The bitmap matches the canvas client size, so the frame uses the same S-scaled geometry
        // as the window.
        using (var bmp = new Bitmap(_canvas.ClientSize.Width, _canvas.ClientSize.Height))
        {
          using (var g = Graphics.FromImage(bmp))
          {
            // Visible child buttons are drawn by hand in their own coordinate space.
            Paint(g);
            // Paint doesn't draw child controls, so each visible button draws itself after the
            // origin is moved to its Left and Top; Save and Restore undo that move before the next
            // button.
            foreach (var c in new[] { _primary, _secondary, _copyText, _copyJson })
            {
              if (!c.Visible) continue;
              var st = g.Save();
              g.TranslateTransform(c.Left, c.Top);
              c.Draw(g, false);
              g.Restore(st);
            }
            bmp.Save(_shot, System.Drawing.Imaging.ImageFormat.Png);
          }
        }
        // Closing after the save ends the demo run, since nothing else keeps it alive.
        Close();
      }
    }

    /// <summary>
    /// Fixed values, so every demo capture shows the same hardware and the same step details.
    /// </summary>
    static ScanReport DemoReport()
    {
      return new ScanReport
      {
        Cpu = new CpuInfo { Name = "AMD Ryzen 7 5700X 8-Core Processor", Cores = 8, Threads = 16, MaxClockMHz = 3400 },
        Gpus = { new GpuInfo { Name = "AMD Radeon RX 5500 XT", VramMB = 8192, VramSource = "directx" } },
        Ram = { TotalGB = 16, SlotsTotal = 2, Modules =
          { new RamModule { CapacityGB = 8, Type = "DDR4", SpeedMHz = 3200, ConfiguredSpeedMHz = 3200 },
            new RamModule { CapacityGB = 8, Type = "DDR4", SpeedMHz = 3200, ConfiguredSpeedMHz = 3200 } } },
        Displays = { new DisplayInfo { Width = 1920, Height = 1080, RefreshHz = 144, Primary = true } },
        MonitorNames = { "AOC 24G1WG4" },
        Peripherals =
        {
          new PeripheralInfo { Kind = "headset", Name = "HyperX Cloud II Wireless", Brand = "HyperX", Wireless = true },
          new PeripheralInfo { Kind = "mouse", Brand = "Logitech", Wireless = true, Receiver = true }
        },
        Os = { Name = "Windows 11 Pro", Build = "26300", Architecture = "64-bit" },
        Sys = { PowerPlan = "Balanced", GameMode = true, Hags = false,
          SystemDriveFreeGB = 182, SystemDriveSizeGB = 476,
          MouseAccel = true, GameDvr = false, MemoryIntegrity = true, UptimeHours = 97 },
        Games = { "valorant", "cs2", "lol" },
        Disks = { new DiskInfo { Name = "Samsung SSD 980 1TB", SizeGB = 931, Type = "SSD", Bus = "NVMe", Health = "Healthy" } }
      };
    }

    /// <summary>
    /// Leaving Done for any other state cancels a pending auto-close; the button row and the canvas
    /// are refreshed for the new state.
    /// </summary>
    void SetState(State s) { _state = s; if (s != State.Done) _closeIn = -1; LayoutButtons(); _canvas.Invalidate(); }

    /// <summary>
    /// Opening or closing the report also cancels the auto-close, so the window doesn't vanish
    /// while someone is reading or copying.
    /// </summary>
    void ToggleDetails() { _details = !_details; _closeIn = -1; LayoutButtons(); _canvas.Invalidate(); }

    // ---------------------------------------------------------------- animation

    void Tick()
    {
      // Runs every 16 ms, and the order matters: move the bar, advance the phases, fill the gauge
      // and maybe spawn the burst, move the particles, count down the close, then repaint only if
      // something is still changing.
      bool working = _state == State.Scanning || _state == State.Sending;
      // During Scanning the target is the reached fraction of steps, e.g. _step 3 of 10 keys gives
      // 0.3; any other state aims at a full bar.
      float target = _state == State.Scanning ? Math.Max(0, _step) / (float)Steps.Keys.Length : 1f;
      // Closes 8% of the remaining gap per frame; after 30 frames about 92% of a jump is covered,
      // giving the smooth catch-up.
      _bar += (target - _bar) * 0.08f;
      _pulse = (_pulse + 0.030f) % 1f;
      _spin = (_spin + 4f) % 360f;

      // 0.0125 per tick means 80 ticks, about 1.28 s at 16 ms, from empty to full.
      if (_state == State.Done && _gauge < 1f) _gauge = Math.Min(1f, _gauge + 0.0125f);   // ~1.3 s to fill
      // Needs _up as well, so demo runs that reach Done without upload data never burst.
      if (_state == State.Done && _gauge >= 1f && !_burstDone && _up != null)
      {
        _burstDone = true;
        SpawnBurst();
      }

      // Walks backwards so RemoveAt doesn't shift an unvisited particle into the current index.
      for (int i = _burst.Count - 1; i >= 0; i--)
      {
        var p = _burst[i];
        p[0] += p[2]; p[1] += p[3];
        // Horizontal speed loses 5% per frame; vertical speed also gets 0.04·S added, which pulls
        // particles down.
        p[2] *= 0.95f;
        p[3] = p[3] * 0.95f + 0.04f * S;      // gravity (screen px / frame²)
        p[4]--;
        if (p[4] <= 0) _burst.RemoveAt(i);
      }

      // The pre-decrement closes on the tick that brings the count from 1 to 0; the return skips
      // repainting a closed form.
      if (_closeIn > 0 && --_closeIn == 0) { Close(); return; }

      // Idle Ready and Error screens aren't redrawn each tick; Done keeps repainting while the
      // gauge fills or the countdown text changes.
      if (working || _burst.Count > 0 || (_state == State.Done && (_gauge < 1f || _closeIn > 0)) || Math.Abs(target - _bar) > 0.002f)
        _canvas.Invalidate();
    }

    // ----------------------------------------------------------------- layout

    void LayoutButtons()
    {
      // Returns early while _canvas is still unassigned.
      if (_canvas == null) return;
      int w = _canvas.ClientSize.Width, h = _canvas.ClientSize.Height;
      int pad = (int)(32 * S), row = (int)(44 * S), gap = (int)(10 * S);

      var visible = new List<RmsButton>();
      // All four buttons are hidden first; only the ones added to visible below are shown, so
      // Scanning and Sending end with no buttons.
      _copyText.Visible = _copyJson.Visible = _primary.Visible = _secondary.Visible = false;

      // The details view shows Copy report, Copy JSON and the primary button turned into a
      // non-primary Back.
      if (_details)
      {
        _primary.Text = Lang.T("Geri", "Back");
        _primary.Primary = false;
        visible.Add(_copyText); visible.Add(_copyJson); visible.Add(_primary);
      }
      else if (_state == State.Ready || _state == State.Done || _state == State.Error)
      {
        // Ready, Done and Error share one row, with the primary reading Try again only in Error.
        _primary.Primary = true;
        _primary.Text = _state == State.Error ? Lang.T("Tekrar dene", "Try again")
          : Lang.T("Raporumu gör", "See my report");
        _secondary.Text = Lang.T("Ayrıntılar", "Details");
        visible.Add(_primary); visible.Add(_secondary);
      }

      // Buttons grow to their text (see RmsButton.PreferredWidth), laid out left to right.
      int x = pad;
      using (var g = CreateGraphics())
      {
        foreach (var b in visible)
        {
          // Each button is at least 120·S wide and grows to its text; all sit on one bottom row,
          // e.g. at S = 1 and a canvas 680 high the row spans y 604 to 648.
          int bw = Math.Max((int)(120 * S), b.PreferredWidth(g, S));
          b.SetBounds(x, h - pad - row, bw, row);
          b.Visible = true;
          b.Enabled = true;
          b.Invalidate();
          x += bw + gap;
        }
      }

      // The box fills from 96·S down to 20·S above the button row, e.g. 680 − 96 − 32 − 44 − 20 =
      // 488 pixels high at S = 1.
      _detailsBox.Visible = _details;
      if (_details)
        _detailsBox.SetBounds(pad, (int)(96 * S), w - 2 * pad, h - (int)(96 * S) - pad - row - (int)(20 * S));
    }

    // --------------------------------------------------------------- drawing

    // Everything below works in real pixels.


    void Card(Graphics g, RectangleF r, Color fill, Color border, float radius)
    {
      // Fills and outlines one rounded rectangle with a 1-pixel border, disposing the path, brush
      // and pen itself.
      using (var p = Ui.Round(r, radius))
      using (var b = new SolidBrush(fill))
      using (var pen = new Pen(border, 1))
      {
        g.FillPath(b, p);
        g.DrawPath(pen, p);
      }
    }

    /// <summary>
    /// Draws the canvas in layers: background and glows, the dot grid, the header, and then either
    /// the details heading, with the text box drawing itself on top, or the body for the current
    /// state.
    /// </summary>
    void Paint(Graphics g)
    {
      int w = _canvas.ClientSize.Width, h = _canvas.ClientSize.Height;
      g.SmoothingMode = SmoothingMode.AntiAlias;
      g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
      g.Clear(Ui.Bg);

      // ambient glow in the corner (the site's texture)
      Color glow = _state == State.Done && _up != null ? Ui.ScoreColor(_up.Points)
        : _state == State.Error ? Ui.Bad : Ui.Gold;
      using (var p = new GraphicsPath())
      {
        // The ellipse extends past the top and right edges, so only its lower-left part shows as a
        // glow in the top-right corner.
        p.AddEllipse(w * 0.40f, -h * 0.5f, w * 0.95f, h * 1.0f);
        using (var b = new PathGradientBrush(p))
        {
          b.CenterColor = Color.FromArgb(52, glow); b.SurroundColors = new[] { Color.FromArgb(0, glow) };
          g.FillPath(b, p);
        }
      }
      using (var p = new GraphicsPath())
      {
        p.AddEllipse(-w * 0.35f, h * 0.55f, w * 0.8f, h * 0.8f);
        using (var b = new PathGradientBrush(p))
        {
          b.CenterColor = Color.FromArgb(18, Ui.Hex("#22D3EE")); b.SurroundColors = new[] { Color.FromArgb(0, Ui.Hex("#22D3EE")) };
          g.FillPath(b, p);
        }
      }

      // subtle grid so the background is not flat
      using (var dot = new SolidBrush(Color.FromArgb(10, Color.White)))
        for (float x = 24 * S; x < w; x += 28 * S)
          for (float y = 96 * S; y < h; y += 28 * S)
            g.FillRectangle(dot, x, y, 1.4f * S, 1.4f * S);

      float pad = 32 * S;

      // ---- header
      Ui.Logo(g, pad, 22 * S, 34 * S);
      using (var b = new SolidBrush(Ui.Ink)) g.DrawString("PelriVia", _fBrand, b, pad + 44 * S, 22 * S);
      // The label is measured so the rounded badge fits the text plus 20·S padding and stays
      // right-aligned against pad.
      string ver = "Scanner 1.3.0";
      var vsz = g.MeasureString(ver, _fLabel);
      var verRect = new RectangleF(w - pad - vsz.Width - 20 * S, 26 * S, vsz.Width + 20 * S, 26 * S);
      Card(g, verRect, Color.FromArgb(160, Ui.Surface2), Ui.Line, 13 * S);
      using (var b = new SolidBrush(Ui.Muted))
        g.DrawString(ver, _fLabel, b, verRect, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });

      // accent bar under the header
      using (var b = new LinearGradientBrush(new RectangleF(0, 75 * S, w, 2 * S), Color.FromArgb(170, Ui.Gold), Color.FromArgb(0, Ui.Gold), 0f))
        g.FillRectangle(b, 0, 76 * S, w * 0.7f, 1.2f * S);
      // The gradient covers the left 70% of the width and a faint plain line continues from there
      // to the edge.
      using (var pen = new Pen(Color.FromArgb(120, Ui.Line)))
        g.DrawLine(pen, w * 0.7f, 76 * S, w, 76 * S);

      // The return leaves the body unpainted, since the details text box covers that area.
      if (_details)
      {
        using (var b = new SolidBrush(Ui.Ink)) g.DrawString(Lang.T("Teknik rapor", "Technical report"), _fH, b, pad - 2 * S, 90 * S - 22 * S);
        return;
      }

      float top = 104 * S;
      // Error and any state not named here fall through to PaintError.
      if (_state == State.Scanning || _state == State.Sending) PaintProgress(g, w, h, pad, top);
      else if (_state == State.Ready) PaintReady(g, w, pad, top);
      else if (_state == State.Done) PaintDone(g, w, h, pad, top);
      else PaintError(g, w, pad, top);
    }

    /// <summary>
    /// Unknown keys come back unchanged, so a new game key still shows, just as its raw key.
    /// </summary>
    static string GameTitle(string k)
    {
      switch (k)
      {
        case "valorant": return "Valorant";
        case "cs2": return "CS2";
        case "lol": return "LoL";
        case "fortnite": return "Fortnite";
        case "rdr2": return "RDR 2";
        case "cyberpunk": return "Cyberpunk 2077";
        case "apex": return "Apex";
        case "r6": return "R6 Siege";
        case "overwatch": return "Overwatch 2";
        case "rocketleague": return "Rocket League";
        case "pubg": return "PUBG";
        case "warzone": return "Warzone";
        case "marvelrivals": return "Marvel Rivals";
        case "dota2": return "Dota 2";
        case "eldenring": return "Elden Ring";
        case "bg3": return "BG3";
        case "ets2": return "ETS 2";
        default: return k;
      }
    }

    static string TierName(string k)
    {
      // The tier key is matched case-insensitively, and a null key is treated as empty.
      switch ((k ?? "").ToLowerInvariant())
      {
        case "iron": return Lang.T("DEMİR", "IRON");
        case "bronze": return Lang.T("BRONZ", "BRONZE");
        case "silver": return Lang.T("GÜMÜŞ", "SILVER");
        case "gold": return Lang.T("ALTIN", "GOLD");
        case "platinum": return Lang.T("PLATİN", "PLATINUM");
        case "diamond": return Lang.T("ELMAS", "DIAMOND");
        case "legend": return Lang.T("EFSANE", "LEGEND");
        // Null tells PaintDone to skip the tier badge altogether.
        default: return null;
      }
    }

    // Short reading under a step, built from what was actually detected.
    string StepDetail(string k)
    {
      // Reads Scanner.Current rather than _result, which StartScan only assigns after the whole
      // scan has finished.
      var r = Scanner.Current;
      if (r == null) return "";
      // Any exception while reading the report gives an empty detail line instead of breaking the
      // paint.
      try
      {
        switch (k)
        {
          case "cpu":
            // The regex drops a trailing core-count phrase, e.g. "AMD Ryzen 7 5700X 8-Core
            // Processor" with 8 cores reads "AMD Ryzen 7 5700X · 8 cores".
            return r.Cpu == null ? "" :
              Regex.Replace(r.Cpu.Name ?? "", @"\s*\d+-Core Processor", "") +
              (r.Cpu.Cores > 0 ? " · " + r.Cpu.Cores + Lang.T(" çekirdek", " cores") : "");
          case "gpu":
            {
              var gs = r.Gpus.ToList();
              // The first non-integrated GPU wins, or the first GPU when all are integrated; VRAM
              // under 1024 MB is left out, and 8192 MB rounds to 8 GB.
              var gpu = gs.FirstOrDefault(x => !x.Integrated) ?? gs.FirstOrDefault();
              return gpu == null ? "" : gpu.Name + (gpu.VramMB.HasValue && gpu.VramMB.Value >= 1024
                ? " · " + Math.Round(gpu.VramMB.Value / 1024d) + " GB" : "");
            }
          case "ram":
            {
              var rm = r.Ram.Modules.ToList().FirstOrDefault();
              // Total RAM is rounded; the first module's type and speed are used, with its
              // configured speed preferred over the rated speed when that is above zero.
              return r.Ram.TotalGB <= 0 ? "" : Math.Round(r.Ram.TotalGB) + " GB" +
                (rm == null ? "" : " " + rm.Type + " " + (rm.ConfiguredSpeedMHz > 0 ? rm.ConfiguredSpeedMHz : rm.SpeedMHz) + " MHz");
            }
          case "disk":
            {
              var disks = r.Disks.ToList();
              // Sizes are summed in GB and then divided by 1024, e.g. 931 GB alone stays under 1
              // and prints as 931 GB, while 2000 GB gives 1.95 and prints as 2.0 TB.
              double gb = disks.Sum(x => x.SizeGB) / 1024d;
              return disks.Count == 0 ? "" :
                disks.Count + Lang.T(" disk · ", " drives · ") +
                (gb >= 1 ? gb.ToString("0.0", Lang.Num) + " TB" : Math.Round(gb * 1024) + " GB") +
                (disks.Any(x => x.Bus == "NVMe") ? " · NVMe" : "");
            }
          case "display":
            {
              var ds = r.Displays.ToList();
              // The primary display is preferred, otherwise the first one; a count is added only
              // when there is more than one display.
              var d = ds.FirstOrDefault(x => x.Primary) ?? ds.FirstOrDefault();
              return d == null ? "" : d.Width + "×" + d.Height + " · " + d.RefreshHz + " Hz" +
                (ds.Count > 1 ? " · " + ds.Count + Lang.T(" ekran", " displays") : "");
            }
          case "peripherals":
            {
              // A device with a receiver is listed by brand and any other device by name; entries
              // that end up empty are dropped.
              var devs = r.Peripherals.ToList().Select(x => x.Receiver ? x.Brand : x.Name)
                .Where(x => !string.IsNullOrEmpty(x)).ToList();
              return devs.Count == 0 ? Lang.T("Adı okunan cihaz yok", "No named devices") : string.Join(" · ", devs);
            }
          case "os":
            return r.Os.Name ?? "";
          case "sys":
            // Laptops show maker and model, desktops the board maker and product; Trim removes the
            // space left when one half is empty.
            return r.Machine.IsLaptop ? (r.Machine.Manufacturer + " " + r.Machine.Model).Trim()
              : (r.Machine.BoardManufacturer + " " + r.Machine.BoardProduct).Trim();
          case "tweaks":
            // Game Mode and mouse acceleration are added only when they are known to be on; null
            // or false adds nothing.
            return r.Sys == null ? "" : r.Sys.PowerPlan +
              (r.Sys.GameMode == true ? Lang.T(" · Oyun Modu açık", " · Game Mode on") : "") +
              (r.Sys.MouseAccel == true ? Lang.T(" · fare ivmesi açık", " · mouse acceleration on") : "");
          case "bench":
            return r.Bench == null ? "" : Lang.T("Tek ", "Single ") + r.Bench.SingleThreadScore.ToString("N0", Lang.Num) +
              Lang.T(" · Çok ", " · Multi ") + r.Bench.MultiThreadScore.ToString("N0", Lang.Num);
          case "games":
            {
              var games = r.Games.ToList();
              // At most four titles are listed, with an ellipsis when there are more.
              return games.Count == 0 ? Lang.T("Desteklenen oyun bulunamadı", "No supported games found")
                : games.Count + Lang.T(" oyun: ", " games: ") +
                  string.Join(", ", games.Take(4).Select(GameTitle)) + (games.Count > 4 ? "…" : "");
            }
        }
      }
      catch { }
      return "";
    }

    void PaintProgress(Graphics g, int w, int h, float pad, float top)
    {
      // The same view serves Sending, which shows a full ring and checks off every row.
      bool sending = _state == State.Sending;

      using (var b = new SolidBrush(Ui.Ink))
        g.DrawString(sending ? Lang.T("Sonuç gönderiliyor", "Sending your result") : Lang.T("Bilgisayarın taranıyor", "Scanning your PC"), _fTitle, b, pad - 3 * S, top - 4 * S);
      using (var b = new SolidBrush(Ui.Muted))
        g.DrawString(sending ? Lang.T("Skorun ve raporun hazırlanıyor…", "Preparing your score and report…") : Lang.T("Dosyalarına ve kişisel bilgilerine dokunulmaz. Yaklaşık 25 saniye sürer.", "Your files and personal data are never touched. Takes about 25 seconds."), _fBody, b, pad, top + 40 * S);

      // The percentage counts the STEPS the scanner has actually reached — it's a
      // real progress indicator, not a timer, and it never outruns the work.
      float p = sending ? 1f : _bar;

      // ---- gauge
      float gs = 236 * S;
      // The gauge box is 236·S square at the left margin; the ring is inset by one stroke width so
      // the thick pen stays inside the box.
      float cx = pad + gs / 2f, cy = top + 96 * S + gs / 2f;
      float stroke = 14 * S;
      var ring = new RectangleF(cx - gs / 2f + stroke, cy - gs / 2f + stroke, gs - stroke * 2f, gs - stroke * 2f);

      // reactor glow behind the ring
      using (var p2 = new GraphicsPath())
      {
        p2.AddEllipse(cx - gs * 0.62f, cy - gs * 0.62f, gs * 1.24f, gs * 1.24f);
        using (var b = new PathGradientBrush(p2))
        {
          b.CenterColor = Color.FromArgb(40, Ui.Gold);
          b.SurroundColors = new[] { Color.FromArgb(0, Ui.Gold) };
          g.FillPath(b, p2);
        }
      }

      using (var track = new Pen(Color.FromArgb(150, Ui.Line), stroke))
        g.DrawEllipse(track, ring);
      using (var rim = new Pen(Color.FromArgb(70, Ui.Line), 1.2f * S))
        g.DrawEllipse(rim, cx - gs / 2f, cy - gs / 2f, gs, gs);

      // tick marks around the ring
      for (int i = 0; i < 60; i++)
      {
        // 60 ticks, 6° apart, start at twelve o'clock; every fifth is longer and thicker, and a
        // tick is lit once i / 60 ≤ p, e.g. p = 0.5 lights ticks 0 through 30.
        double ang = i * Math.PI / 30;
        float r1 = gs / 2f - 4 * S, r2 = gs / 2f - (i % 5 == 0 ? 9 : 6) * S;
        using (var pen = new Pen(i / 60f <= p ? Color.FromArgb(200, Ui.Gold) : Color.FromArgb(70, Ui.Muted),
          (i % 5 == 0 ? 1.8f : 1f) * S))
          g.DrawLine(pen, cx + (float)Math.Sin(ang) * r1, cy - (float)Math.Cos(ang) * r1,
            cx + (float)Math.Sin(ang) * r2, cy - (float)Math.Cos(ang) * r2);
      }

      // Below 0.5% no arc is drawn; above it the arc runs clockwise from twelve o'clock through
      // 360·p degrees, with a wider faint copy underneath as a glow.
      if (p > 0.005f)
      {
        using (var grad = new LinearGradientBrush(ring, Ui.Hex("#FB923C"), Ui.Gold, 45f))
        {
          using (var glow = new Pen(Color.FromArgb(55, Ui.Gold), stroke * 2f)
            { StartCap = LineCap.Round, EndCap = LineCap.Round })
            g.DrawArc(glow, ring, -90, 360f * p);
          using (var arc = new Pen(grad, stroke)
            { StartCap = LineCap.Round, EndCap = LineCap.Round })
            g.DrawArc(arc, ring, -90, 360f * p);
        }
      }

      // moving reflection on the ring while working
      if (!sending || p < 1f)
      {
        // Fourteen 3° segments with alpha rising from 12 to 181 follow _spin around just outside
        // the ring; while sending p is 1, so this shows only during scanning.
        for (int i = 0; i < 14; i++)
        {
          float a = _spin - 90 + i * 3;
          int alpha = 12 + i * 13;
          using (var pen = new Pen(Color.FromArgb(alpha, Color.White), 2.4f * S))
            g.DrawArc(pen, ring.X - 9 * S, ring.Y - 9 * S, ring.Width + 18 * S, ring.Height + 18 * S, a, 3f);
        }
      }

      var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
      // Turkish puts the percent sign before the number and English after it, decided by Lang.Tr.
      using (var b = new SolidBrush(Ui.Ink))
        g.DrawString((Lang.Tr ? "%" : "") + Math.Round(p * 100) + (Lang.Tr ? "" : "%"), _fRing, b, new RectangleF(cx - gs / 2f, cy - 34 * S, gs, 60 * S), center);
      using (var b = new SolidBrush(Ui.Muted))
        g.DrawString(sending ? Lang.T("GÖNDERİLİYOR", "SENDING") : Lang.T("TARANIYOR", "SCANNING"), _fLabel, b, new RectangleF(cx - gs / 2f, cy + 22 * S, gs, 20 * S), center);

      // Clamped so the label stays a valid index both at -1, before any report, and at
      // Steps.Keys.Length, after the last step.
      int cur = Math.Max(0, Math.Min(Steps.Keys.Length - 1, _step));
      using (var b = new SolidBrush(Ui.Gold))
        g.DrawString(sending ? Lang.T("Rapor hazırlanıyor", "Preparing report") : Steps.Label(Steps.Keys[cur]) + "…", _fH, b,
          new RectangleF(pad, cy + gs / 2f + 14 * S, gs, 30 * S), new StringFormat { Alignment = StringAlignment.Center });

      // ---- step checklist on the right
      int steps = Steps.Keys.Length;
      float lx = pad + gs + 36 * S, lw = w - lx - pad;
      float rowH = 42 * S;
      for (int i = 0; i < steps; i++)
      {
        float y = top + 86 * S + i * rowH;
        // Sending marks every row done; otherwise rows below _step are done and the row equal to
        // _step is active, so with _step at the key count no row is active.
        bool done = sending || i < _step;
        bool active = !sending && i == _step;

        if (active)
          Card(g, new RectangleF(lx - 10 * S, y - 4 * S, lw + 10 * S, rowH - 4 * S),
            Color.FromArgb(22, Ui.Gold), Color.FromArgb(110, Ui.Gold), 10 * S);

        var dot = new RectangleF(lx, y + 6 * S, 22 * S, 22 * S);
        // The vertical connector is drawn under every dot except the last one and turns green once
        // its row is done.
        if (i < steps - 1)
          using (var pen = new Pen(done ? Color.FromArgb(120, Ui.Ok) : Ui.Line, 1.5f * S))
            g.DrawLine(pen, dot.X + 11 * S, dot.Bottom + 3 * S, dot.X + 11 * S, y + rowH + 3 * S);

        if (done)
        {
          using (var b = new SolidBrush(Color.FromArgb(45, Ui.Ok))) g.FillEllipse(b, dot);
          using (var pen = new Pen(Ui.Ok, 2.2f * S) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            g.DrawLines(pen, new[] { new PointF(dot.X + 6 * S, dot.Y + 11.5f * S), new PointF(dot.X + 9.5f * S, dot.Y + 15 * S), new PointF(dot.X + 16 * S, dot.Y + 7.5f * S) });
        }
        else if (active)
        {
          // The halo grows from 4·S to 11·S while its alpha falls from 90 to 0, giving a pulse
          // that repeats with _pulse.
          float pr = (4 + 7 * _pulse) * S;
          using (var b = new SolidBrush(Color.FromArgb((int)(90 * (1 - _pulse)), Ui.Gold)))
            g.FillEllipse(b, dot.X + 11 * S - pr, dot.Y + 11 * S - pr, pr * 2, pr * 2);
          using (var b = new SolidBrush(Ui.Gold)) g.FillEllipse(b, dot.X + 6 * S, dot.Y + 6 * S, 10 * S, 10 * S);
        }
        else
        {
          using (var pen = new Pen(Ui.Line, 2f * S)) g.DrawEllipse(pen, dot.X + 2 * S, dot.Y + 2 * S, dot.Width - 4 * S, dot.Height - 4 * S);
        }

        var single = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
        // Done rows show what was detected, the active row shows a scanning hint and pending rows
        // show nothing; without a detail the label moves down 7·S to sit centred.
        string detail = done ? StepDetail(Steps.Keys[i]) : active ? Lang.T("taranıyor…", "scanning…") : "";
        using (var b = new SolidBrush(done || active ? Ui.Ink : Ui.Muted))
          g.DrawString(Steps.Label(Steps.Keys[i]), active ? _fStepOn : _fStep, b,
            new RectangleF(lx + 34 * S, y + (detail.Length > 0 ? 0 : 7 * S), lw - 34 * S, 22 * S), single);
        if (detail.Length > 0)
          using (var b = new SolidBrush(active ? Color.FromArgb(200, Ui.Gold) : Ui.Muted))
            g.DrawString(detail, _fDet, b, new RectangleF(lx + 34 * S, y + 20 * S, lw - 34 * S, 18 * S), single);
      }
    }

    // Same detections the progress view shows — reused for the idle summary.
    List<string[]> Summary()
    {
      // Builds label and value pairs for the graphics card, CPU, RAM, monitor and gear, leaving
      // out any part that wasn't detected; an empty list comes back while no result exists.
      var rows = new List<string[]>();
      var r = _result;
      if (r == null) return rows;
      var gs = r.Gpus.ToList();
      var gpu = gs.FirstOrDefault(x => !x.Integrated) ?? gs.FirstOrDefault();
      if (gpu != null) rows.Add(new[] { Lang.T("EKRAN KARTI", "GRAPHICS CARD"),
        gpu.Name + (gpu.VramMB.HasValue && gpu.VramMB.Value >= 1024 ? " · " + Math.Round(gpu.VramMB.Value / 1024d) + " GB" : "") });
      if (r.Cpu != null) rows.Add(new[] { Lang.T("İŞLEMCİ", "CPU"), Regex.Replace(r.Cpu.Name ?? "", @"\s*\d+-Core Processor", "") });
      if (r.Ram != null && r.Ram.TotalGB > 0)
      {
        var rm = r.Ram.Modules.ToList().FirstOrDefault();
        rows.Add(new[] { "RAM", Math.Round(r.Ram.TotalGB) + " GB" + (rm != null ? " " + rm.Type + " " + (rm.ConfiguredSpeedMHz > 0 ? rm.ConfiguredSpeedMHz : rm.SpeedMHz) + " MHz" : "") });
      }
      var ds = r.Displays.ToList();
      var d = ds.FirstOrDefault(x => x.Primary) ?? ds.FirstOrDefault();
      // The first monitor name, when present, is put before the resolution and refresh rate of the
      // chosen display.
      if (d != null) rows.Add(new[] { Lang.T("MONİTÖR", "MONITOR"), (r.MonitorNames.Count > 0 ? r.MonitorNames[0] + " · " : "") + d.Width + "×" + d.Height + " · " + d.RefreshHz + " Hz" });
      // Unlike StepDetail, a receiver entry here also says it is a wireless receiver.
      var names = r.Peripherals.ToList().Select(p => p.Receiver ? p.Brand + Lang.T(" kablosuz alıcı", " wireless receiver") : p.Name)
        .Where(x => !string.IsNullOrEmpty(x)).ToList();
      if (names.Count > 0) rows.Add(new[] { Lang.T("EKİPMANLAR", "GEAR"), string.Join(" · ", names) });
      return rows;
    }

    // Label + value per row; the value is clipped to its cell.
    void PaintSummary(Graphics g, float x, float y, float width, int max = 9)
    {
      var single = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
      // Each row takes 48·S: the label in small caps, then the value trimmed with an ellipsis to
      // the given width; max limits how many rows are drawn.
      foreach (var row in Summary().Take(max))
      {
        using (var b = new SolidBrush(Ui.Muted)) g.DrawString(row[0], _fLabel, b, x, y);
        using (var b = new SolidBrush(Ui.Ink)) g.DrawString(row[1], _fBody, b, new RectangleF(x, y + 17 * S, width, 24 * S), single);
        y += 48 * S;
      }
    }

    void PaintReady(Graphics g, int w, float pad, float top)
    {
      using (var b = new SolidBrush(Ui.Ink)) g.DrawString(Lang.T("Tarama tamamlandı", "Scan complete"), _fTitle, b, pad - 3 * S, top);
      using (var b = new SolidBrush(Ui.Muted))
        g.DrawString(Lang.T("Skorunu, oyunlardaki FPS’ini ve sana özel raporunu görmek için “Raporumu gör”e bas.", "Click “See my report” to get your score, game FPS and personal report."), _fBody, b, new RectangleF(pad, top + 44 * S, w - 2 * pad, 50 * S));

      // The card is sized from the same row count that PaintSummary will draw: rows × 48·S plus
      // 24·S padding.
      int rows = Summary().Count;
      Card(g, new RectangleF(pad, top + 96 * S, w - 2 * pad, rows * 48 * S + 24 * S), Color.FromArgb(150, Ui.Surface), Ui.Line, 14 * S);
      PaintSummary(g, pad + 20 * S, top + 110 * S, w - 2 * pad - 40 * S);
    }

    void PaintDone(Graphics g, int w, int h, float pad, float top)
    {
      // Points fall back to 0 without upload data, which gives a near-empty ring with its 1°
      // minimum sweep.
      int pts = _up != null ? _up.Points : 0;
      Color sc = Ui.ScoreColor(pts);
      bool hasTips = _up != null && _up.Tips.Count > 0;

      float gd = 200 * S;
      float gx = pad, gy = top;

      // Ring with build-up animation and reactor glow behind it.
      float stroke = 15 * S;
      var rim = new RectangleF(gx + stroke / 2f, gy + stroke / 2f, gd - stroke, gd - stroke);
      // Cubic ease-out: a _gauge of 0.5 already gives 0.875, so the animation is fast at first and
      // slows at the end.
      float eased = 1f - (float)Math.Pow(1 - _gauge, 3);   // ease-out
      // The 270° arc starts at 135°, the lower left, and maps 10000 points to a full sweep, e.g.
      // 5789 points reach 156.3° once eased is 1; the minimum is 1°.
      float sweep = Math.Max(1f, 270f * Math.Min(1f, pts / 10000f) * eased);

      using (var p = new GraphicsPath())
      {
        p.AddEllipse(gx - gd * 0.2f, gy - gd * 0.2f, gd * 1.4f, gd * 1.4f);
        using (var b = new PathGradientBrush(p))
        {
          b.CenterColor = Color.FromArgb((int)(60 * eased), sc);
          b.SurroundColors = new[] { Color.FromArgb(0, sc) };
          g.FillPath(b, p);
        }
      }

      // tick marks: brighter up to the current value
      for (int i = 0; i <= 27; i++)
      {
        // 28 ticks 10° apart cover the same 270° as the arc; i = 0, 9, 18 and 27 are longer, and a
        // tick is lit once i·10 ≤ sweep.
        double ang = (135 + i * 10) * Math.PI / 180;
        float r1 = gd / 2f + 4 * S, r2 = gd / 2f + (i % 9 == 0 ? 11 : 7) * S;
        float cx = gx + gd / 2f, cy = gy + gd / 2f;
        using (var pen = new Pen(i * 10 <= sweep ? Color.FromArgb(200, sc) : Color.FromArgb(60, Ui.Muted), (i % 9 == 0 ? 1.8f : 1f) * S))
          g.DrawLine(pen, cx + (float)Math.Cos(ang) * r1, cy + (float)Math.Sin(ang) * r1,
            cx + (float)Math.Cos(ang) * r2, cy + (float)Math.Sin(ang) * r2);
      }

      using (var track = new Pen(Ui.Line, stroke) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        g.DrawArc(track, rim, 135, 270);
      using (var glow = new Pen(Color.FromArgb(45, sc), stroke * 1.7f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        g.DrawArc(glow, rim, 135, sweep);
      using (var arc = new Pen(sc, stroke) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        g.DrawArc(arc, rim, 135, sweep);

      var center = new StringFormat { Alignment = StringAlignment.Center };
      using (var b = new SolidBrush(Ui.Muted)) g.DrawString(Lang.T("RMS SKOR", "RMS SCORE"), _fLabel, b, new RectangleF(gx, gy + gd * 0.30f, gd, 20 * S), center);
      // Points are shown on a 100 scale with one decimal and count up with eased, e.g. 5789 ends
      // at 57.9.
      using (var b = new SolidBrush(Ui.Ink)) g.DrawString((pts * eased / 100.0).ToString("0.0", Lang.Num), _fScore, b, new RectangleF(gx, gy + gd * 0.38f, gd, 70 * S), center);
      using (var b = new SolidBrush(Ui.Muted)) g.DrawString("/ 100", _fBody, b, new RectangleF(gx, gy + gd * 0.66f, gd, 24 * S), center);

      // ---- right: headline, badges + parts
      float lx = gx + gd + 34 * S, lw = w - lx - pad;

      // badges then headline
      if (_up != null)
      {
        // Verified scans get a check mark and a green badge, others an amber badge; the tier badge
        // follows 8·S to its right only when TierName knows the tier.
        string badge = (_up.Verified ? "✓ " : "") + (_up.Verified ? Lang.T("Doğrulanmış tarama", "Verified scan") : Lang.T("Doğrulanmamış", "Unverified"));
        var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        Color bg = _up.Verified ? Ui.Ok : Ui.Hex("#FBBF24");
        var bs = g.MeasureString(badge, _fLabel);
        var br = new RectangleF(lx, top + 2 * S, bs.Width + 22 * S, 26 * S);
        using (var p = Ui.Round(br, 13 * S))
        using (var bb = new SolidBrush(Color.FromArgb(30, bg))) using (var pen = new Pen(Color.FromArgb(120, bg)))
        { g.FillPath(bb, p); g.DrawPath(pen, p); }
        using (var b = new SolidBrush(bg)) g.DrawString(badge, _fLabel, b, br, fmt);

        string tname = TierName(_up.Tier);
        if (tname != null)
        {
          var ts = g.MeasureString(tname, _fTier);
          var tr = new RectangleF(br.Right + 8 * S, br.Y, ts.Width + 24 * S, br.Height);
          using (var p = Ui.Round(tr, 13 * S))
          using (var tb = new LinearGradientBrush(tr, Color.FromArgb(70, sc), Color.FromArgb(20, sc), 0f))
          using (var pen = new Pen(Color.FromArgb(160, sc)))
          { g.FillPath(tb, p); g.DrawPath(pen, p); }
          using (var b = new SolidBrush(sc)) g.DrawString(tname, _fTier, b, tr, fmt);
        }
      }

      using (var b = new SolidBrush(Ui.Ink))
        g.DrawString(Lang.T("Skorun hazır!", "Your score is ready!"), _fH, b, lx - 2 * S, top + 36 * S);

      // ---- part-by-part breakdown (what actually feeds the score)
      bool showParts = _up != null && _up.Parts.Count > 0;
      bool hasFps = _up != null && _up.Fps.Count > 0;

      if (showParts)
      {
        float py = top + 70 * S;
        // A negative Better hides the percentile line; otherwise it is drawn in three measured
        // pieces so only the percentage takes the score colour.
        if (_up.Better >= 0)
        {
          // Mixed styling within one line: the percentage is drawn in the score colour.
          string before = Lang.T("Taranan bilgisayarların ", "Stronger than ");
          // Turkish puts % first and adds the ablative suffix, e.g. 63 reads "%63’ünden güçlü";
          // English reads "63% of scanned PCs".
          string pct = Lang.Tr ? "%" + _up.Better : _up.Better + "%";
          string after = Lang.Tr ? "’" + TrAblative(_up.Better) + " güçlü" : " of scanned PCs";
          float x0 = lx;
          using (var brush = new SolidBrush(Ui.Muted)) { g.DrawString(before, _fBody, brush, x0, py); x0 += g.MeasureString(before, _fBody).Width - 6 * S; }
          // -6 S undoes MeasureString's trailing padding.
          using (var brush = new SolidBrush(sc)) { g.DrawString(pct, _fTipT, brush, x0, py + 0.5f * S); x0 += g.MeasureString(pct, _fTipT).Width - 6 * S; }
          using (var brush = new SolidBrush(Ui.Muted)) g.DrawString(after, _fBody, brush, x0, py);
          py += 30 * S;
        }

        // Each part row splits the right column: name and model in the first 46%, the bar from 48%
        // to 90%, and the value right-aligned in the last 10%.
        foreach (var kv in _up.Parts)
        {
          string label = PartLabel(kv.Key), model = PartModel(kv.Key);
          // Name and model are drawn separately; the model is cut to the space left
          // after the name so the score bar always starts in the same place.
          var nameR = new RectangleF(lx, py, lw * 0.46f, 18 * S);
          using (var b = new SolidBrush(Ui.Ink)) g.DrawString(label, _fNum, b, nameR.X, nameR.Y);
          float wName = g.MeasureString(label, _fNum).Width;
          if (model.Length > 0)
            using (var b = new SolidBrush(Ui.Muted)) g.DrawString(model, _fDet, b,
              new RectangleF(nameR.X + wName, nameR.Y + 1 * S, nameR.Width - wName, 18 * S),
              new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap });

          var barR = new RectangleF(lx + lw * 0.48f, py + 5 * S, lw * 0.42f, 7 * S);
          Card(g, barR, Ui.Surface2, Ui.Surface2, 3.5f * S);
          // The part value is multiplied by 100 so ScoreColor works on the same 0 to 10000 scale
          // as the total points.
          Color c = Ui.ScoreColor(kv.Value * 100);
          // The filled width follows the value and the ease but is never below 4·S, so a zero
          // score still shows a stub.
          float filled = Math.Max(4 * S, barR.Width * Math.Min(1f, kv.Value / 100f) * eased);
          using (var p = Ui.Round(new RectangleF(barR.X, barR.Y, filled, barR.Height), 3.5f * S))
          using (var bb = new LinearGradientBrush(new RectangleF(barR.X - 1, barR.Y, barR.Width + 2, barR.Height),
            ControlPaint.Dark(c, 0.15f), c, 0f))
            g.FillPath(bb, p);

          using (var b = new SolidBrush(Ui.Ink))
            g.DrawString(((int)Math.Round(kv.Value * eased)).ToString(), _fNum, b,
              new RectangleF(lx + lw * 0.90f, py, lw * 0.10f, 18 * S), new StringFormat { Alignment = StringAlignment.Far });
          py += 23 * S;
        }
      }
      else
      {
        // Without part scores the hardware summary is shown, limited to three rows when tip cards
        // need the space below and five otherwise.
        PaintSummary(g, lx, top + 78 * S, lw, hasTips ? 3 : 5);
      }

      // The FPS and tip sections start just below the 200·S ring.
      float fy = top + 222 * S;

      // ---- FPS estimate cards
      if (hasFps)
      {
        // "installed" only when something estimated is actually on this PC.
        bool inst = _up.Fps.Any(f => f[2] == "1");
        using (var b = new SolidBrush(Ui.Gold))
          g.DrawString(inst ? Lang.T("OYUNLARINDA TAHMİNİ FPS", "ESTIMATED FPS IN YOUR GAMES")
            : Lang.T("POPÜLER OYUNLARDA TAHMİNİ FPS", "ESTIMATED FPS IN POPULAR GAMES"), _fLabel, b, pad, fy);

        // Cards share the width evenly, e.g. at S = 1, w = 800 and 4 cards: (800 − 64 − 30) / 4 =
        // 176.5 pixels each.
        int n = _up.Fps.Count;
        float gap = 10 * S;
        float cw = (w - 2 * pad - gap * (n - 1)) / n;
        float ch = 62 * S;
        for (int i = 0; i < n; i++)
        {
          var f = _up.Fps[i];
          // Text that doesn't parse leaves v at 0, which shows as 0 FPS in the lowest colour band.
          int v; int.TryParse(f[1], out v);
          // Colour bands: 144 and up, 60 to 143, 40 to 59, and below 40.
          Color c = v >= 144 ? Ui.Ok : v >= 60 ? Ui.Hex("#22D3EE") : v >= 40 ? Ui.Hex("#FBBF24") : Ui.Bad;
          var r = new RectangleF(pad + i * (cw + gap), fy + 20 * S, cw, ch);
          Card(g, r, Color.FromArgb(170, Ui.Surface), Ui.Line, 12 * S);
          // colored left rail
          using (var b = new LinearGradientBrush(new RectangleF(r.X, r.Y, 4 * S, r.Height), c, Color.FromArgb(0, c), 90f))
          using (var p = Ui.Round(new RectangleF(r.X, r.Y + 10 * S, 3 * S, r.Height - 20 * S), 1.5f * S))
            g.FillPath(b, p);

          using (var b = new SolidBrush(Ui.Muted))
            g.DrawString(f[0], _fDet, b, new RectangleF(r.X + 14 * S, r.Y + 9 * S, r.Width - 22 * S, 16 * S),
              new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap });
          string num = ((int)Math.Round(v * eased)).ToString();
          using (var b = new SolidBrush(c)) g.DrawString(num, _fFps, b, r.X + 11 * S, r.Y + 24 * S);
          using (var b = new SolidBrush(Ui.Muted))
            g.DrawString("FPS", _fLabel, b, r.X + 15 * S + g.MeasureString(num, _fFps).Width - 8 * S, r.Y + 38 * S);

          // Only installed games get the small installed tag in the lower right corner of the
          // card.
          if (f[2] == "1")
          {
            string tag = Lang.T("YÜKLÜ", "INSTALLED");
            var ts = g.MeasureString(tag, _fTag);
            var tr = new RectangleF(r.Right - ts.Width - 18 * S, r.Bottom - 22 * S, ts.Width + 10 * S, 15 * S);
            using (var p = Ui.Round(tr, 7.5f * S)) using (var b = new SolidBrush(Color.FromArgb(40, Ui.Ok))) g.FillPath(b, p);
            using (var b = new SolidBrush(Ui.Ok)) g.DrawString(tag, _fTag, b, tr, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
          }
        }
        // Tips move down by the card height plus the heading gap, and only when FPS cards were
        // drawn.
        fy += ch + 34 * S;
      }

      // Particles are drawn after the FPS cards and before the tips, so tip cards cover any that
      // fall that far.
      PaintBurst(g);

      // ---- recommendations
      if (hasTips)
      {
        float ty = fy;
        using (var b = new SolidBrush(Ui.Gold))
          g.DrawString(Lang.T("SANA ÖZEL ÖNERİLER", "TIPS FOR YOUR PC"), _fLabel, b, pad, ty);

        int n = _up.Tips.Count;
        float gap = 12 * S;
        float cw = (w - 2 * pad - gap * (n - 1)) / n;
        // Tip cards are 12·S shorter when the FPS row takes space above them.
        float ch = hasFps ? 112 * S : 124 * S;

        for (int i = 0; i < n; i++)
        {
          var r = new RectangleF(pad + i * (cw + gap), ty + 24 * S, cw, ch);
          Card(g, r, Color.FromArgb(170, Ui.Surface), Ui.Line, 14 * S);
          using (var b = new LinearGradientBrush(new RectangleF(r.X, r.Y, r.Width, 3 * S), Color.FromArgb(200, Ui.Gold), Color.FromArgb(0, Ui.Gold), 0f))
            g.FillRectangle(b, r.X + 14 * S, r.Y, r.Width * 0.6f, 2 * S);

          // numbered badge
          var badge = new RectangleF(r.X + 14 * S, r.Y + 14 * S, 24 * S, 24 * S);
          using (var b = new SolidBrush(Color.FromArgb(40, Ui.Gold))) g.FillEllipse(b, badge);
          using (var b = new SolidBrush(Ui.Gold)) g.DrawString((i + 1).ToString(), _fNum, b, badge,
            new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });

          using (var b = new SolidBrush(Ui.Ink))
            g.DrawString(_up.Tips[i][0], _fTipT, b,
              new RectangleF(r.X + 46 * S, r.Y + 12 * S, r.Width - 58 * S, 40 * S),
              new StringFormat { Trimming = StringTrimming.EllipsisWord });
          using (var b = new SolidBrush(Ui.Muted))
            g.DrawString(_up.Tips[i][1], _fSmall, b, new RectangleF(r.X + 14 * S, r.Y + 54 * S, r.Width - 28 * S, r.Height - 62 * S),
              new StringFormat { Trimming = StringTrimming.EllipsisWord });
        }
      }

      // ---- footer hint
      string foot = _closeIn > 0
        ? Lang.T("Raporun tarayıcında açıldı. Bu pencere ", "Your report opened in your browser. This window closes in ") +
          (int)Math.Ceiling(_closeIn * TickMs / 1000.0) + Lang.T(" sn sonra kapanacak.", " s.")
        : Lang.T("Raporunda FPS tahminleri, darboğaz analizi ve yükseltme önerileri seni bekliyor.", "Your report has FPS estimates, bottleneck analysis and upgrade tips.");
      // The countdown text rounds up, e.g. 562 frames × 16 ms = 8.99 s reads as 9; the line sits
      // just above the button row at h − 106·S.
      using (var b = new SolidBrush(Ui.Muted))
        g.DrawString(foot, _fSmall, b, new RectangleF(pad, h - 32 * S - 44 * S - 30 * S, w - 2 * pad, 22 * S));
    }

    void PaintError(Graphics g, int w, float pad, float top)
    {
      using (var b = new SolidBrush(Ui.Bad))
        g.DrawString(Lang.T("Bir sorun oluştu", "Something went wrong"), _fTitle, b, pad - 3 * S, top);
      // A null error shows an empty body under the heading.
      using (var b = new SolidBrush(Ui.Ink))
        g.DrawString(_error ?? "", _fBody, b, new RectangleF(pad, top + 48 * S, w - 2 * pad, 120 * S));
    }

    // ----------------------------------------------------------- effects

    void SpawnBurst()
    {
      // Places the burst at the tip of the score arc, using the same fixed ring position as
      // PaintDone: pad 32·S, top 104·S and a 200·S ring.
      double pts = _up.Points;
      float ringSize = 200 * S;
      float cx = 32 * S + ringSize / 2f, cy = 104 * S + ringSize / 2f;
      // The radius runs along the middle of the 15·S stroke, half of 200·S minus 7.5·S.
      float r = ringSize / 2f - 7.5f * S;
      // Same end angle as the arc at full ease, e.g. 5789 points give 135 + 156.3 = 291.3°.
      double ang = (135 + 270 * Math.Min(1, pts / 10000.0)) * Math.PI / 180;
      float x = cx + (float)(Math.Cos(ang) * r), y = cy + (float)(Math.Sin(ang) * r);
      for (int i = 0; i < 46; i++)
      {
        double a = Rnd.NextDouble() * Math.PI * 2;
        // 46 particles leave in random directions at 1.5·S to 6·S per frame, each with an extra
        // 1.2·S upward push.
        float s = (1.5f + (float)Rnd.NextDouble() * 4.5f) * S;
        // Life is 40 to 69 frames and the radius factor 1.2 to 3.4, which PaintBurst multiplies by
        // S.
        _burst.Add(new float[]
        {
          x, y,
          (float)(Math.Cos(a) * s), (float)(Math.Sin(a) * s - 1.2f * S),
          40 + Rnd.Next(30), 1.2f + (float)Rnd.NextDouble() * 2.2f
        });
      }
    }

    void PaintBurst(Graphics g)
    {
      // Needs _up for the score colour, so nothing is drawn without upload data.
      if (_burst.Count == 0 || _up == null) return;
      Color c = Ui.ScoreColor(_up.Points);
      foreach (var s in _burst)
      {
        // Alpha is six times the remaining life, clamped to 0 to 255, so a particle with 40 frames
        // left draws at 240 and fades from there.
        int alpha = (int)Math.Max(0, Math.Min(255, s[4] * 6));
        float sz = s[5] * S;
        // Each particle has a one-in-four chance per frame to be white instead of the score
        // colour, which makes the burst sparkle.
        using (var b = new SolidBrush(Color.FromArgb(alpha, Rnd.Next(4) == 0 ? Color.White : c)))
          g.FillEllipse(b, s[0] - sz, s[1] - sz, sz * 2, sz * 2);
      }
    }

    // ------------------------------------------------------------ helpers

    // ---- part labels/models for the breakdown (same parts the score uses)

    string PartLabel(string k)
    {
      // Keys not listed come back unchanged as their own label.
      switch (k)
      {
        case "gpu": return Lang.T("Ekran kartı", "Graphics");
        case "cpu": return Lang.T("İşlemci", "CPU");
        case "ram": return "RAM";
        case "monitor": return Lang.T("Monitör", "Monitor");
        case "storage": return Lang.T("Depolama", "Storage");
        default: return k;
      }
    }

    string PartModel(string k)
    {
      // Every model string starts with two spaces so it sits apart from the label it is drawn
      // after; an empty string means no model is shown.
      if (_result == null) return "";
      try
      {
        switch (k)
        {
          case "gpu":
            var gpus = _result.Gpus.ToList();
            var gpu = gpus.FirstOrDefault(x => !x.Integrated) ?? gpus.FirstOrDefault();
            // Vendor words are removed from the front, e.g. "AMD Radeon RX 5500 XT" becomes
            // "Radeon RX 5500 XT", since only "Radeon(TM) " is stripped.
            return gpu == null ? "" : "  " + Regex.Replace(gpu.Name ?? "", @"^(NVIDIA |AMD |Intel\(R\) )|GeForce |Radeon\(TM\) ", "");
          case "cpu":
            // Strips the core-count phrase, vendor prefixes, (R) and (TM) marks and a trailing
            // "CPU @ clock", e.g. "AMD Ryzen 7 5700X 8-Core Processor" becomes "Ryzen 7 5700X".
            return _result.Cpu == null ? "" : "  " + Regex.Replace(_result.Cpu.Name ?? "", @"\s*\d+-Core Processor|^(AMD |Intel\(R\) Core\(TM\) )|\(R\)|\(TM\)|\s*CPU @.*$", "").Trim();
          case "ram":
            var m = _result.Ram.Modules.ToList().FirstOrDefault();
            return "  " + Math.Round(_result.Ram.TotalGB) + " GB" + (m != null ? " " + m.Type : "");
          case "monitor":
            var ds = _result.Displays.ToList();
            var d = ds.FirstOrDefault(x => x.Primary) ?? ds.FirstOrDefault();
            // Only the height is used, e.g. 1920×1080 at 144 Hz reads "1080p · 144 Hz".
            return d == null ? "" : "  " + d.Height + "p · " + d.RefreshHz + " Hz";
          case "storage":
            // NVMe is checked before SSD, and anything else falls through to HDD.
            return _result.Disks.ToList().Any(x => x.Bus == "NVMe") ? "  NVMe SSD" :
              _result.Disks.ToList().Any(x => x.Type == "SSD") ? "  SSD" : "  HDD";
        }
      }
      catch { }
      return "";
    }

    /// <summary>Turkish ablative suffix after a percentage, chosen by how the number
    /// is read aloud (20 → "sinden", 30 → "undan").</summary>
    static string TrAblative(int n)
    {
      // Only the digits matter, so the sign is dropped first.
      n = Math.Abs(n);
      if (n == 0) return "ından";                 // 0'ın sesi
      // Every multiple of 100 takes the same suffix, 1000 included.
      if (n % 100 == 0) return "ünden";           // yüzler: 100'ün
      int ones = n % 10, tens = (n % 100) / 10;
      // A nonzero last digit alone decides the suffix, e.g. 63 uses ones 3 and gets "ünden".
      if (ones != 0)
        return new[] { "", "inden", "sinden", "ünden", "ünden", "inden", "sından", "sinden", "inden", "undan" }[ones];
      // Round tens use the tens digit, e.g. 40 gets "ından".
      return new[] { "", "undan", "sinden", "undan", "ından", "sinden", "ından", "inden", "inden", "ından" }[tens];
    }

    static void OpenUrl(string url)
    {
      // Shell execute hands the URL to the default browser; where it can't, as under Mono on Linux,
      // xdg-open gets it. A failure to launch is ignored.
      try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
      catch { try { Process.Start("xdg-open", "\"" + url + "\""); } catch { } }
    }

    void Copy(string text, RmsButton b, string label)
    {
      // Clipboard.SetText rejects an empty string, so empty text is replaced by a single space;
      // the button's caption reports success or failure.
      try { Clipboard.SetText(string.IsNullOrEmpty(text) ? " " : text); b.Text = Lang.T("Kopyalandı ✓", "Copied ✓"); }
      catch { b.Text = Lang.T("Kopyalanamadı", "Couldn’t copy"); }
      // A one-shot timer restores the original caption after 1.6 s and then stops and disposes
      // itself.
      var t = new System.Windows.Forms.Timer { Interval = 1600 };
      t.Tick += (s, e) => { b.Text = label; t.Stop(); t.Dispose(); };
      t.Start();
    }

    static string Health(string h)
    {
      // Any value other than the three known strings, null included, is shown as unknown.
      switch (h) { case "Healthy": return Lang.T("Sağlıklı", "Healthy"); case "Warning": return Lang.T("Uyarı", "Warning"); case "Unhealthy": return Lang.T("Sorunlu", "Failing"); default: return Lang.T("Bilinmiyor", "Unknown"); }
    }

    /// <summary>
    /// Builds the plain-text report in a fixed section order and is shown in the details box and
    /// copied as-is; empty CPU, GPU, disk and display data show a could-not-read line instead of
    /// vanishing.
    /// </summary>
    static string BuildText(ScanReport r)
    {
      var sb = new StringBuilder();
      string n = Environment.NewLine;

      sb.Append(Lang.T("İŞLEMCİ", "CPU") + n);
      // The base clock is MHz divided by 1000 with one decimal, e.g. 3400 becomes 3.4 GHz.
      if (r.Cpu != null) sb.Append(string.Format("  {0}{1}  {2} {3} / {4} {5}, {6} {7} GHz{8}", r.Cpu.Name, n, r.Cpu.Cores, Lang.T("çekirdek", "cores"), r.Cpu.Threads, Lang.T("iş parçacığı", "threads"), Lang.T("temel hız", "base clock"), (r.Cpu.MaxClockMHz / 1000.0).ToString("0.0", Lang.Num), n));
      else sb.Append("  " + Lang.T("Okunamadı", "Couldn’t read") + n);

      sb.Append(n + Lang.T("EKRAN KARTI", "GRAPHICS CARD") + n);
      if (r.Gpus.Count == 0) sb.Append("  " + Lang.T("Okunamadı", "Couldn’t read") + n);
      foreach (var g in r.Gpus)
      {
        // VRAM of 1024 MB or more is shown in GB with up to one decimal, e.g. 8192 gives 8 and
        // 1536 gives 1.5; smaller values stay in MB, and a missing value reads unknown.
        string mem = g.VramMB.HasValue ? (g.VramMB.Value >= 1024 ? (g.VramMB.Value / 1024.0).ToString("0.#", Lang.Num) + " GB" : g.VramMB.Value + " MB") : Lang.T("bilinmiyor", "unknown");
        sb.Append("  " + g.Name + (g.Integrated ? Lang.T(" (dahili)", " (integrated)") : "") + n + "    " + Lang.T("Bellek", "Memory") + ": " + mem + " (" + Lang.T("kaynak", "source") + ": " + (g.VramSource ?? "-") + "), " + Lang.T("sürücü", "driver") + " " + g.DriverVersion + n);
      }

      sb.Append(n + Lang.T("BELLEK (RAM)", "MEMORY (RAM)") + n);
      sb.Append(string.Format("  {0} {1} GB, {2} {3} / {4} {5}{6}", Lang.T("Toplam", "Total"), r.Ram.TotalGB.ToString("0.#", Lang.Num), r.Ram.Modules.Count, Lang.T("modül takılı", "modules installed"), r.Ram.SlotsTotal, Lang.T("yuva", "slots"), n));
      // The configured speed is shown when it is above zero, otherwise the rated speed; the rated
      // speed is always repeated in parentheses.
      foreach (var m in r.Ram.Modules)
        sb.Append(string.Format("  - {0} GB {1} {2} MHz ({3} {4} MHz) {5} {6}{7}", m.CapacityGB.ToString("0.#", Lang.Num), m.Type, m.ConfiguredSpeedMHz > 0 ? m.ConfiguredSpeedMHz : m.SpeedMHz, Lang.T("destekli", "rated"), m.SpeedMHz, m.Manufacturer, m.PartNumber, n));

      sb.Append(n + Lang.T("SİSTEM", "SYSTEM") + n);
      sb.Append("  " + r.Machine.Manufacturer + " " + r.Machine.Model + (string.IsNullOrEmpty(r.Machine.ProductVersion) ? "" : " (" + r.Machine.ProductVersion + ")") + n);
      sb.Append("  " + Lang.T("Anakart", "Motherboard") + ": " + r.Machine.BoardManufacturer + " " + r.Machine.BoardProduct + n);
      sb.Append("  " + Lang.T("Tür", "Type") + ": " + (r.Machine.IsLaptop ? Lang.T("Dizüstü", "Laptop") : Lang.T("Masaüstü", "Desktop")) + n);

      sb.Append(n + Lang.T("DİSKLER", "DRIVES") + n);
      if (r.Disks.Count == 0) sb.Append("  " + Lang.T("Okunamadı", "Couldn’t read") + n);
      foreach (var d in r.Disks)
        sb.Append(string.Format("  - {0}: {1:0} GB, {2}, {3}, {4}{5}", d.Name, d.SizeGB, d.Type == "Unknown" ? Lang.T("Bilinmiyor", "Unknown") : d.Type, d.Bus, Health(d.Health), n));

      sb.Append(n + Lang.T("EKRANLAR", "DISPLAYS") + n);
      if (r.Displays.Count == 0) sb.Append("  " + Lang.T("Okunamadı", "Couldn’t read") + n);
      foreach (var d in r.Displays)
      {
        sb.Append(string.Format("  - {0} x {1} @ {2} Hz{3}{4}", d.Width, d.Height, d.RefreshHz, d.Primary ? Lang.T(" (ana ekran)", " (main display)") : "", n));
        // A warning line is added only when the display could run a higher refresh rate at its
        // current resolution.
        if (d.MaxRefreshHzAtThisResolution > d.RefreshHz)
          sb.Append("    " + Lang.T(string.Format("Dikkat: Monitörün bu çözünürlükte {0} Hz'e kadar çıkabiliyor ama şu an {1} Hz'de çalışıyor!", d.MaxRefreshHzAtThisResolution, d.RefreshHz), string.Format("Note: your monitor supports up to {0} Hz at this resolution but runs at {1} Hz!", d.MaxRefreshHzAtThisResolution, d.RefreshHz)) + n);
      }
      if (r.MonitorNames.Count > 0) sb.Append("  " + Lang.T("Monitör", "Monitor") + ": " + string.Join(", ", r.MonitorNames) + n);

      // This section is left out when no peripherals were found.
      if (r.Peripherals.Count > 0)
      {
        sb.Append(n + Lang.T("MOUSE / KLAVYE / KULAKLIK", "MOUSE / KEYBOARD / HEADSET") + n);
        foreach (var pr in r.Peripherals)
        {
          // Any kind other than mouse or keyboard is labelled as a headset.
          string kind = pr.Kind == "mouse" ? "Mouse" : pr.Kind == "keyboard" ? Lang.T("Klavye", "Keyboard") : Lang.T("Kulaklık", "Headset");
          string what = pr.Receiver ? pr.Brand + Lang.T(" kablosuz alıcı (modeli sitede seçebilirsin)", " wireless receiver (pick the model on the site)") : pr.Name + (pr.Wireless ? Lang.T(" (kablosuz)", " (wireless)") : "");
          sb.Append("  - " + kind + ": " + what + n);
        }
      }

      sb.Append(n + Lang.T("İŞLETİM SİSTEMİ", "OPERATING SYSTEM") + n);
      sb.Append("  " + r.Os.Name + " (" + r.Os.Architecture + "), " + Lang.T("derleme", "build") + " " + r.Os.Build + n);

      var t = r.Sys;
      // The whole settings block is skipped when no system settings were read.
      if (t != null)
      {
        // Tri-state values read on, off or unknown, with null meaning the scanner couldn't read
        // the setting.
        Func<bool?, string> yes = v => v == null ? Lang.T("bilinmiyor", "unknown") : v.Value ? Lang.T("açık", "on") : Lang.T("kapalı", "off");
        sb.Append(n + Lang.T("OYUN AYARLARI VE SİSTEM", "GAMING SETTINGS AND SYSTEM") + n);
        sb.Append("  " + Lang.T("Güç planı", "Power plan") + ": " + (t.PowerPlan ?? Lang.T("bilinmiyor", "unknown")) + n);
        sb.Append("  " + Lang.T("Oyun Modu", "Game Mode") + ": " + yes(t.GameMode) + ", " + Lang.T("GPU zamanlaması (HAGS)", "GPU scheduling (HAGS)") + ": " + yes(t.Hags) + n);
        // The drive line needs a size above zero; battery and BIOS lines appear only when that
        // data exists.
        if (t.SystemDriveSizeGB > 0)
          sb.Append("  " + Lang.T("Sistem diski", "System drive") + ": " + t.SystemDriveFreeGB.ToString("0", Lang.Num) + " GB " + Lang.T("boş", "free") + " / " + t.SystemDriveSizeGB.ToString("0", Lang.Num) + " GB" + n);
        if (t.BatteryHealthPct != null)
          sb.Append(string.Format("  {0}: {1}{2}{3}", Lang.T("Batarya sağlığı", "Battery health"), Lang.T("%" + t.BatteryHealthPct, t.BatteryHealthPct + "%"), t.BatteryCycles != null ? ", " + t.BatteryCycles + Lang.T(" şarj döngüsü", " charge cycles") : "", n));
        if (!string.IsNullOrEmpty(t.BiosVersion))
          sb.Append("  BIOS: " + t.BiosVendor + " " + t.BiosVersion + (t.BiosDate != null ? " (" + t.BiosDate + ")" : "") + n);
        sb.Append("  " + Lang.T("Fare ivmesi", "Mouse acceleration") + ": " + yes(t.MouseAccel) + ", " + Lang.T("Arka planda oyun kaydı", "Background game recording") + ": " + yes(t.GameDvr) + ", " + Lang.T("Bellek Bütünlüğü", "Memory Integrity") + ": " + yes(t.MemoryIntegrity) + n);
        // 48 hours or more is shown in days, anything shorter in hours.
        if (t.UptimeHours != null)
          sb.Append("  " + Lang.T("Son yeniden başlatma", "Last restart") + ": " + (t.UptimeHours >= 48 ? (t.UptimeHours / 24) + Lang.T(" gün önce", " days ago") : t.UptimeHours + Lang.T(" saat önce", " hours ago")) + n);
      }
      // The first discrete GPU with a driver date is used; the line is added even when the
      // settings block above was skipped.
      var gdrv = r.Gpus.FirstOrDefault(x => !x.Integrated && x.DriverDate != null);
      if (gdrv != null) sb.Append("  " + Lang.T("Ekran kartı sürücüsü tarihi", "Graphics driver date") + ": " + gdrv.DriverDate + n);

      sb.Append(n + Lang.T("YÜKLÜ OYUNLAR (yalnızca sitede FPS tahmini olanlar)", "INSTALLED GAMES (only ones with FPS estimates on the site)") + n);
      // Game keys go through GameTitle, so unknown keys are printed as they are.
      sb.Append("  " + (r.Games.Count == 0 ? Lang.T("Bulunamadı", "None found") : string.Join(", ", r.Games.Select(GameTitle))) + n);

      if (r.Bench != null)
      {
        sb.Append(n + Lang.T("PERFORMANS TESTİ", "PERFORMANCE TEST") + n);
        sb.Append("  " + Lang.T("Tek çekirdek", "Single-core") + ": " + r.Bench.SingleThreadScore.ToString("N0", Lang.Num) + n);
        sb.Append(string.Format("  {0}: {1} ({2} {3}){4}", Lang.T("Çok çekirdek", "Multi-core"), r.Bench.MultiThreadScore.ToString("N0", Lang.Num), r.Bench.ThreadsUsed, Lang.T("iş parçacığı", "threads"), n));
        if (r.Bench.MemoryGBs > 0) sb.Append("  " + Lang.T("Bellek hızı", "Memory speed") + ": " + r.Bench.MemoryGBs.ToString("0.0", Lang.Num) + " GB/s" + n);
        // A negative background load means it wasn't measured; Turkish puts the percent sign
        // first.
        if (r.Bench.BackgroundCpuPct >= 0) sb.Append("  " + Lang.T("Test öncesi arka plan yükü", "Background load before test") + ": " + Lang.T("%", "") + r.Bench.BackgroundCpuPct.ToString("0", Lang.Num) + Lang.T("", "%") + n);
        // The clock-limit line appears only when a limit above zero was measured.
        if (r.Bench.ClockLimitPct > 0) sb.Append(string.Format("  {0}: {1} ({2} {3}){4}", Lang.T("Yük altında hız sınırı", "Clock limit under load"), Lang.T("%" + r.Bench.ClockLimitPct, r.Bench.ClockLimitPct + "%"), Lang.T("anlık", "current"), Lang.T("%" + r.Bench.ClockPct, r.Bench.ClockPct + "%"), n));
        sb.Append("  " + Lang.T("Süre", "Duration") + ": " + (r.Bench.DurationMs / 1000.0).ToString("0.0", Lang.Num) + Lang.T(" sn", " s") + n);
      }

      if (r.Warnings.Count > 0)
      {
        sb.Append(n + Lang.T("UYARILAR (teknik)", "WARNINGS (technical)") + n);
        foreach (var w in r.Warnings) sb.Append("  - " + w + n);
      }
      return sb.ToString();
    }
  }
}
