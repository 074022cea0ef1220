/*
 * Owns the process-wide reader session. Create hands out the single instance. Open attaches to the
 * device, takes a named system mutex and switches to command mode. Close returns the device to
 * autonomic mode before detaching. Attach and Detach bracket the session with LED and beeper
 * signals that block the calling thread. IsOpen is shared state read by Attach's error path and by
 * the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using TorveRel.Native;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace TorveRel
{
    public partial class Reader
    {
        private readonly ILogger<Reader> _logger;
        private ReaderMutex _mutex;
        /// <summary>
        /// Counts Create calls across the process. Only the first call returns a Reader and every
        /// later one throws, so the container must register it as a singleton, as AddTorveRel does.
        /// </summary>
        private static int _instanceCount = 0;

        public Mode Mode { get; private set; }
        public bool IsOpen { get; private set; }

        private Reader(ILogger<Reader> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Close runs from the finalizer as well when the reader is still open, which also resets
        /// the mode and plays the detach signal.
        /// </summary>
        ~Reader()
        {
            if (IsOpen)
                Close();
        }

        public static Reader Create(IServiceProvider provider)
        {
            if (Interlocked.Increment(ref _instanceCount) > 1)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionMessage_DIRegError);
            }

            var logger = provider.GetRequiredService<ILogger<Reader>>();
            return new Reader(logger);
        }

        public bool Open()
        {
            _logger.LogInformation("Reader open");
            Status st = Attach();
            // Command mode is set only after a successful attach; a failed attach returns false
            // and leaves the mode unchanged. A mutex conflict throws ReaderException out of Open
            // instead.
            IsOpen = (Status.Ok == st);
            if (IsOpen)
                SetMode(Mode.Command);
            return IsOpen;
        }

        public void Close()
        {
            _logger.LogInformation("Reader close");
            // The mode is switched back and IsOpen cleared before detaching, so the native mode
            // call and the yellow signal run while the library is still attached.
            SetMode(Mode.Autonomic);
            IsOpen = false;
            Detach();
        }
        private Status SetMode(Mode mode)
        {
            Mode = mode;
            return Wrapper.rfcom_set_mode(mode);
        }
        private Status Attach(bool indicate = true)
        {
            Status stat = Wrapper.elrolia_attach();

            if (stat == Status.Ok)
            {
                // The mutex is created after the attach succeeds; its constructor throws
                // AllreadyAttached if a mutex with that name already exists. A reader open here
                // keeps its attachment; any other attach just made is released.
                try
                {
                    _mutex = new ReaderMutex();
                }
                catch (ReaderException)
                {
                    if (!IsOpen)
                        Wrapper.elrolia_detach();
                    throw;
                }
                if (indicate)
                    AppliedIndication();
            }

            return stat;
        }

        private void Detach()
        {
            // The mutex is disposed last, and _mutex is null if Attach never created one.
            DetachIndication();
            Wrapper.elrolia_detach();
            _mutex?.Dispose();
        }

        private static readonly CfgColor Red = CfgColor.FromRgb(0xff, 0x00, 0x00);
        private static readonly CfgColor Green = CfgColor.FromRgb(0x00, 0xff, 0x00);
        private static readonly CfgColor Blue = CfgColor.FromRgb(0x00, 0x00, 0xff);
        private static readonly CfgColor Yellow = CfgColor.FromRgb(0xff, 0xff, 0x00);
        private static readonly CfgColor Violet = CfgColor.FromRgb(0xee, 0x82, 0xee);

        /// <summary>
        /// Each of the five colors is lit for 250 ms with one short beep, followed by a 250 ms
        /// sleep, so Open blocks for about 1.25 seconds after a successful attach.
        /// </summary>
        private void AppliedIndication()
        {
            List<CfgColor> colors = new List<CfgColor>();

            colors.Add(Red); colors.Add(Green); colors.Add(Blue);  colors.Add(Yellow); colors.Add(Violet);

            foreach (var color in colors)
            {
                Wrapper.cfg_led(color.r, color.g, color.b, 250);
                Wrapper.cfg_beep(100, 40, 1);
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Three yellow flashes with beeps block for about 750 ms.
        /// </summary>
        private void DetachIndication()
        {
            List<CfgColor> colors = new List<CfgColor>();

            colors.Add(Yellow); colors.Add(Yellow); colors.Add(Yellow);

            foreach (var color in colors)
            {
                Wrapper.cfg_led(color.r, color.g, color.b, 250);
                Wrapper.cfg_beep(100, 40, 1);
                Thread.Sleep(250);
            }

        }

    }
}
