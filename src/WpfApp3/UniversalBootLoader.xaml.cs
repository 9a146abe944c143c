/*
 * Drives a firmware update of one remote unit as a state machine kept in bl_state. An update click
 * queues BL1 and enters BL_INIT, after which QC queries are queued every two seconds until the
 * unit leaves App mode; a later bootloaderUpdated event then starts the exchange with a properties
 * request. Each send_bl_* method sends one 0x2fXX command, and v2_handler answers the matching
 * 0xafXX reply by calling bl_state_handler with the next state; guarded states advance only from
 * an expected predecessor. The path runs through properties, partition status, an optional backup
 * erase or app save, app erase, block-wise flashing paced by 0xaf16 acks with a resend timer, a
 * hash check against bl_st, a hash save and a run-app command. Replies and event callbacks are
 * moved onto the control's dispatcher before they touch state or the UI.
 */
#pragma warning disable SYSLIB0014 // Type or member is obsolete

using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarroTro;
using WpfApp1;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for UniversalBootLoader.xaml
    /// </summary>
    public partial class UniversalBootLoader : UserControl
    {

        /// <summary>
        /// Token source for the block-resend timer; task_check_for_bootloader_timeout swaps in a
        /// fresh source and cancels the previous one, so the older timer loop stops at its next
        /// check.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Built in BL_PREPARE from the reported app address, the partition size and the chosen
        /// file; it sends hex blocks, moves _offset toward virtual_max_address and holds the local
        /// hash compared against the 0xaf02 reply.
        /// </summary>
        public Boot_flash_utility_st_v2 bl_st;
        private MainWindow _m;
        public RemoteUnit _r;

        public string strFileName;
        public int lineno = 0;
        public int maxlineno = 0;
        public int curline = 0;

        private bool flash_in_progress = false;

        /// <summary>
        /// Set from property types 0x05, 0x06 and 0x04 in parse_v2_boot_loader_properties; app_addr
        /// and part_size feed the bl_st constructor.
        /// </summary>
        private UInt32 app_addr;
        private UInt32 bak_addr;
        private UInt32 part_size;
        public bool updateinprogress = false;

        /// <summary>
        /// Counts 0xaf16 acks in the current block; the next block is sent only when it reaches
        /// flash_block_size, and it is reset at flash start and after each block.
        /// </summary>
        public int flash_ack_count;

        /// <summary>
        /// Update steps. BL_INACTIVE is both the starting value and the value a finished or failed
        /// update returns to.
        /// </summary>
        public enum BL_STATE_T
        {
            BL_IDLE = 0,
            BL_READY,
            BL_REPORT_ARCH,
            BL_INIT,
            BL_HASH_APP,
            BL_PART_STATUS,
            BL_VERIFY_APP,
            BL_HASH_BAK,
            BL_VERIFY_BAK,
            BL_APP_ERASE,
            BL_BAK_ERASE,
            BL_COPY_APP,
            BL_SAVE_APP,
            BL_COPY_BAK,
            BL_FLASH_START,
            BL_FLASHING,
            BL_FLASHING_DONE,
            BL_SAVE_HASH,
            BL_VERIFY,
            BL_RESTART,
            BL_COMPLETE,
            BL_INACTIVE,
            BL_PREPARE,
            BL_APP_RESTORE
        };

        public string bl_update_mode = "APP";

        public BL_STATE_T bl_state = BL_STATE_T.BL_INACTIVE;

        /// <summary>
        /// Frames per block, which is also the number of 0xaf16 acks awaited before the next block;
        /// it drops to 4 when the property reply reports processor id 1104.
        /// </summary>
        public int flash_block_size = 7;

        /// <summary>
        /// Progress dots: they grow by two characters per ack and are cleared at exactly 100
        /// characters, i.e. every 50 acks; the null start value concatenates as empty.
        /// </summary>
        public string ticker;

        /// <summary>
        /// Trace text captured when the app erase completes, so each progress update rewrites the
        /// counter line instead of appending to it.
        /// </summary>
        public string stat_text;

        /// <summary>
        /// Set when a block is sent from BL_FLASHING and cleared by any 0xaf16 ack; the resend
        /// timer re-sends the last frame only while it is still true.
        /// </summary>
        public bool _awaiting_ack;

        /// <summary>
        /// Finds the main window on the UI thread (null if none is open), then subscribes to the
        /// unit's v2 replies and bootloader updates; close_me removes both. strFileName is still
        /// null here, so the file box starts empty.
        /// </summary>
        public UniversalBootLoader(RemoteUnit r)
        {
            this.InitializeComponent();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            }));
            this._r = r;
            currentFile.Text = strFileName;
            _r.rnV2Received += v2_handler;
            _r.bootloaderUpdated += handle_message;
            setModeIndicator();
        }

        /// <summary>
        /// Links polling to the protocol: every update refreshes the indicators, and the first one
        /// that sees run_mode BL while in BL_INIT requests the architecture report. Later updates
        /// do no more, because bl_state has moved past BL_INIT.
        /// </summary>
        public void handle_message(object sender, EventArgs e)
        {
            setModeIndicator();
            if ((_r.run_mode == "BL") && (bl_state == BL_STATE_T.BL_INIT))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Console.WriteLine("Kick off BL Process");
                    flashTrace.Text += "Bootloader Ready" + Environment.NewLine;
                    flashTrace.Text += "Initializing Bootloader...";

                    bl_state_handler(BL_STATE_T.BL_REPORT_ARCH);
                }));
            }
        }

        /// <summary>
        /// Any run mode other than exactly App, including BL or null, lights the bootloader
        /// indicator.
        /// </summary>
        public void setModeIndicator()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_r.run_mode == "App")
                {
                    indicatorApp.Foreground = Application.Current.Resources["Green2ButtonBrush"] as SolidColorBrush;
                    indicatorBL.Foreground = Application.Current.Resources["WhiteButtonBrush"] as SolidColorBrush;
                }
                else
                {
                    indicatorApp.Foreground = Application.Current.Resources["WhiteButtonBrush"] as SolidColorBrush;
                    indicatorBL.Foreground = Application.Current.Resources["Green2ButtonBrush"] as SolidColorBrush;
                }
            }));
        }

        /// <summary>
        /// Handles every reply on the dispatcher, so state checks are serialised with UI clicks and
        /// with the resend timer's check. Each case maps one 0xafXX reply to a next state, and
        /// bl_state_handler ignores most calls made from an unexpected state.
        /// </summary>
        public void v2_handler(object sender, rn_v2_EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.V2_Command)
                {
                    case 0xaf01:
                        if (bl_state == BL_STATE_T.BL_IDLE)
                        {
                            flashTrace.Text += "Bootloader Ready...";
                        }
                        break;
                    // Final check after flashing: the first 8 bytes of the reply are read as a
                    // 64-bit hash and compared with bl_st's hash. On a match the hash is saved;
                    // otherwise bl_st is closed and the machine returns to BL_INACTIVE, so a new
                    // update can start.
                    case 0xaf02:
                        if (bl_state == BL_STATE_T.BL_FLASHING_DONE)
                        {
                            UInt64 remote_hash_val = BitConverter.ToUInt64(e.Message, 0);
                            UInt64 local_hash_val = bl_st._partition_hash_local;
                            if (remote_hash_val == local_hash_val)
                            {
                                flashTrace.Text += "Verification Successful" + Environment.NewLine;
                                flashTrace.Text += "Finishing up....";
                                bl_state_handler(BL_STATE_T.BL_SAVE_HASH);
                            }
                            else
                            {
                                flashTrace.Text += "Verification Failed" + Environment.NewLine;
                                bl_st.close();
                                bl_state = BL_STATE_T.BL_INACTIVE;
                            }
                        }
                        break;
                    // This case has no state check, but bl_state_handler acts only if bl_state is
                    // BL_PART_STATUS.
                    case 0xaf03:
                        flashTrace.Text += "Bak Partition Hash Complete" + Environment.NewLine;
                        flashTrace.Text += "Erasing Bak Partition...";
                        bl_state_handler(BL_STATE_T.BL_BAK_ERASE);
                        break;
                    // Backup erased: the app erase follows. This is the path taken when the
                    // partition status reported both values non-zero.
                    case 0xaf09:
                        if (bl_state == BL_STATE_T.BL_BAK_ERASE)
                        {
                            flashTrace.Text += "Bak Partition Erased" + Environment.NewLine;
                            flashTrace.Text += "Erasing App Partition...";
                            bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                        }
                        break;
                    case 0xaf06:
                        if (bl_state == BL_STATE_T.BL_SAVE_APP)
                        {
                            flashTrace.Text += "App Saved" + Environment.NewLine;
                            flashTrace.Text += "Erasing App Partition...";
                            bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                        }
                        break;
                    // Erase done, so flashing starts; bl_state stays BL_APP_ERASE until the first
                    // full block is acked and BL_FLASHING is entered.
                    case 0xaf08:
                        if (bl_state == BL_STATE_T.BL_APP_ERASE)
                        {
                            flashTrace.Text += "App Erased" + Environment.NewLine;
                            flashTrace.Text += "Sending Firmware...";
                            stat_text = flashTrace.Text;
                            bl_state_handler(BL_STATE_T.BL_FLASH_START);
                            // Reset after the first block is sent; no ack can be counted in
                            // between, because acks are handled on this same dispatcher.
                            flash_ack_count = 0;
                        }
                        break;
                    case 0xaf16:
                        ticker += ". ";
                        if(ticker.Length == 100)
                        {
                            ticker = "";
                        }
                        // Progress line: stat_text, then the current offset over the last address
                        // (for example 2048 / 65535), then the dots.
                        flashTrace.Text = stat_text + bl_st._offset.ToString() + " / " + bl_st.virtual_max_address.ToString() + ticker;
                        flash_ack_count++;
                        _awaiting_ack = false;
                        // Only the ack that completes a block acts; with a block size of 7, acks 1
                        // to 6 only update the display.
                        if(flash_ack_count == flash_block_size)
                        {
                            // Once _offset has passed virtual_max_address the whole image is out,
                            // and the device is asked for its app hash.
                            if (bl_st._offset > bl_st.virtual_max_address)
                            {
                                flashTrace.Text = stat_text + "  Sending Complete" + Environment.NewLine;
                                flashTrace.Text += "Verifying Firmware...";
                                bl_state_handler(BL_STATE_T.BL_FLASHING_DONE);
                            }
                            else
                            {
                                _awaiting_ack = false;
                                // Stops the current resend timer and arms a new one before the
                                // next block goes out. The new timer's check runs on this
                                // dispatcher, so it sees the _awaiting_ack set by BL_FLASHING
                                // below.
                                cts.Cancel();
                                task_check_for_bootloader_timeout();
                                bl_state_handler(BL_STATE_T.BL_FLASHING);
                                flash_ack_count = 0;
                            }
                        }
                        break;
                    // Requests the app hash without a state check; the hash reply is acted on only
                    // in BL_FLASHING_DONE.
                    case 0xaf0b:
                        flashTrace.Text += Environment.NewLine;
                        flashTrace.Text += "Flashing Complete" + Environment.NewLine;
                        flashTrace.Text += "Verifying Firmware...";
                        bl_state_handler(BL_STATE_T.BL_HASH_APP);
                        break;
                    // Hash saved: bl_st is closed and the restart step tells the device to run the
                    // app.
                    case 0xaf0d:
                            flashTrace.Text += "All Set" + Environment.NewLine;
                            flashTrace.Text += "Rebooting Device...";
                            bl_st.close();
                        bl_state_handler(BL_STATE_T.BL_RESTART);
                        break;
                    // Property reply: it sets the addresses, partition size, processor id and
                    // block size. Parsing must finish before BL_PREPARE builds bl_st from them.
                    case 0xaf17:
                        parse_v2_boot_loader_properties(e.Message, e.V2_Length);
                        flashTrace.Text += "Initialization Complete" + Environment.NewLine;
                        flashTrace.Text += "Checking Partitions...";
                        bl_state_handler(BL_STATE_T.BL_PREPARE);
                        break;
                    // Partition status: two 32-bit values at offsets 0 and 4 choose the path. The
                    // four branches cover every combination: both zero, or only flags non-zero,
                    // erase the app at once; only hbak non-zero saves the app first; both non-zero
                    // erase the backup first.
                    case 0xaf1b:
                        Int32 flags;
                        Int32 hbak;
                        flags = _m.DU.danteGet32bitInt(0, e.Message);
                        hbak = _m.DU.danteGet32bitInt(4, e.Message);
                        flashTrace.Text += "Partitions OK" + Environment.NewLine;
                        if ((flags == 0) && (hbak == 0))
                        {
                            flashTrace.Text += "Erasing App Partition...";
                            bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                        }
                        else

                        if ((flags == 0) && (hbak != 0))
                        {
                            flashTrace.Text += "Saving App Partition...";
                            bl_state_handler(BL_STATE_T.BL_SAVE_APP);
                        }
                        else

                        if ((flags != 0) && (hbak == 0))
                        {
                            flashTrace.Text += "Erasing App Partition...";
                            bl_state_handler(BL_STATE_T.BL_APP_ERASE);
                        }
                        else

                        if ((flags != 0) && (hbak != 0))
                        {
                            flashTrace.Text += "Erasing Bak Partition...";
                            bl_state_handler(BL_STATE_T.BL_BAK_ERASE);
                        }
                            break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Transition table. A guarded case sets bl_state and sends one command only when bl_state
        /// holds the expected predecessor, so a duplicate or late reply is ignored. The hash, copy,
        /// restart, flash start, flashing and save-hash cases act on every call.
        /// </summary>
        private void bl_state_handler(BL_STATE_T _bl_state_)
        {
            switch (_bl_state_)
            {

                // Sends one packet carrying both the 0x2f17 and 0x2f18 frames, without changing
                // bl_state.
                case BL_STATE_T.BL_READY:
                    send_bl_init(null, null);
                    break;

                // Only an inactive machine can start an update, so a second click during an update
                // does nothing.
                case BL_STATE_T.BL_INIT:
                    if(bl_state == BL_STATE_T.BL_INACTIVE) {
                        bl_state =_bl_state_;
                        bl_init();
                    }
                    break;
                case BL_STATE_T.BL_REPORT_ARCH:
                    if (bl_state == BL_STATE_T.BL_INIT) {
                        bl_state = _bl_state_;
                        send_bl_report_arch(null,null);
                    }
                    break;

                case BL_STATE_T.BL_PART_STATUS:
                    if (bl_state == BL_STATE_T.BL_PREPARE)
                    {
                        bl_state = _bl_state_;
                        send_bl_get_part_status(null, null);
                    }
                    break;

                // bl_st is built here, after the property reply has set app_addr and part_size;
                // partition status is then requested at once.
                case BL_STATE_T.BL_PREPARE:
                    if(bl_state == BL_STATE_T.BL_REPORT_ARCH) {
                        bl_state = BL_STATE_T.BL_PREPARE;
                        bl_st = new Boot_flash_utility_st_v2(_r, app_addr, part_size, strFileName);
                        bl_state_handler(BL_STATE_T.BL_PART_STATUS);
                    }
                    break;

                case BL_STATE_T.BL_BAK_ERASE:
                    if (bl_state == BL_STATE_T.BL_PART_STATUS) {
                        bl_state = BL_STATE_T.BL_BAK_ERASE;
                        send_bl_erase_bak(null, null);
                    }
                    break;
                case BL_STATE_T.BL_HASH_APP:
                        send_bl_hash_app(null, null);
                    break;
                case BL_STATE_T.BL_HASH_BAK:
                        send_bl_hash_bak(null, null);
                    break;
                // Reached from a saved app, from partition status or from a finished backup erase.
                case BL_STATE_T.BL_APP_ERASE:
                    if (bl_state == BL_STATE_T.BL_SAVE_APP || 
                        bl_state == BL_STATE_T.BL_PART_STATUS || 
                        bl_state == BL_STATE_T.BL_BAK_ERASE)
                        {
                        bl_state = BL_STATE_T.BL_APP_ERASE;
                            send_bl_erase_app(null, null);
                    }
                    break;
                case BL_STATE_T.BL_SAVE_APP:
                    if (bl_state == BL_STATE_T.BL_PART_STATUS)
                    {
                        bl_state = _bl_state_;
                        send_bl_save_app(null, null);
                    }
                    break;
                // Sends the same command as BL_SAVE_APP but leaves bl_state unchanged.
                case BL_STATE_T.BL_COPY_APP:
                    send_bl_save_app(null, null);
                    break;

                // Passes through BL_COMPLETE and ends in BL_INACTIVE within one call, so another
                // update can start as soon as the run-app command is sent.
                case BL_STATE_T.BL_RESTART:
                    bl_state = BL_STATE_T.BL_COMPLETE;
                    send_bl_run_app(null, null);
                    bl_state = BL_STATE_T.BL_INACTIVE;
                    break;

                // First block: curline is reset and bl_state is left as it is. _awaiting_ack is
                // not set, so the resend timer does not cover this block.
                case BL_STATE_T.BL_FLASH_START:
                    curline = 0;
                    bl_st.send_hex_block_v2(flash_block_size);
                    break;
                case BL_STATE_T.BL_FLASHING:
                    bl_state = BL_STATE_T.BL_FLASHING;
                    // When _offset is already past the last address, nothing is sent and
                    // _awaiting_ack keeps its value.
                    if (bl_st._offset <= bl_st.virtual_max_address)
                    {
                        _awaiting_ack = true;
                        bl_st.send_hex_block_v2(flash_block_size);
                    }
                    break;
                // Requests the app hash once and moves to BL_FLASHING_DONE, the state in which the
                // 0xaf02 reply is accepted.
                case BL_STATE_T.BL_FLASHING_DONE:
                    if (bl_state == BL_STATE_T.BL_FLASHING)
                    {
                        bl_state = BL_STATE_T.BL_FLASHING_DONE;
                        send_bl_hash_app(null, null);
                        Console.WriteLine("Yay!  Flashing done");
                    }
                        break;

                case BL_STATE_T.BL_SAVE_HASH:
                    bl_state = BL_STATE_T.BL_SAVE_HASH;
                    send_bl_save_hash(null, null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns -1 if no file is chosen; otherwise it starts polling for bootloader mode and
        /// returns 0. bl_state_handler ignores the return value.
        /// </summary>
        public int bl_init()
        {
            if (string.IsNullOrEmpty(strFileName))
            {
                MessageBox.Show("Please Select A Firmware File");
                return -1;
            }
            if (bl_update_mode ==  "APP") {
                rnBL1(null, null);
            }

            // Not awaited: polling runs on its own while this method returns.
            task_check_for_bootloader_ready();
            return 0;
        }

        private void rnBL1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads type-length-value records: a 16-bit type, a 16-bit length, and a 32-bit value read
        /// from the start of the value field, after which ptr moves by the length. With len 16 and
        /// 4-byte values, records at 0 and 8 are read and the loop stops at 16. A zero length still
        /// moves ptr by 4.
        /// </summary>
        private void parse_v2_boot_loader_properties(byte[] message, UInt16 len)
        {
            UInt16 type, vlen;
            UInt32 data;
            int ptr = 0;
            while (ptr < (len - 4))
            {
                type = (UInt16)_m.DU.danteGet16bitInt(ptr, message);
                ptr += 2;
                vlen = (UInt16)_m.DU.danteGet16bitInt(ptr, message);
                ptr += 2;
                data = (UInt32)_m.DU.danteGet32bitInt(ptr, message);
                ptr += vlen;
                switch (type)
                {
                    case 0x03:
                        // Keeps only the low 12 bits: 0x12345678 becomes 0x678 and is shown as
                        // Proc ID: 0x0678.
                        data = (data & 0x0fff);
                        bl_mpu_info.Content = "Proc ID: 0x" + data.ToString("X04");
                        _r.mcu_id = data;
                        // The smaller block size is not set back anywhere in this control.
                        if (data == 1104)
                        {
                            flash_block_size = 4;
                        };
                        break;
                    case 0x04:
                        bl_part_size.Content = "Part Sz: 0x" + data.ToString("X05");
                        part_size = data;
                        break;
                    case 0x05:
                        bl_app_addr.Content = "APP: 0x" + data.ToString("X08");
                        app_addr = data;
                        break;
                    case 0x06:
                        bl_bak_addr.Content = "BAK: 0x" + data.ToString("X08");
                        bak_addr = data;
                        break;
                    case 0x08:
                        bl_ver.Content = "Boot Loader Ver: 0x" + data.ToString("X04");
                        break;
                }
            }
            Console.WriteLine("Hey");
        }

        /// <summary>
        /// Sends a text command as UTF-8 by unicast to the unit's address, passing ports 18700 and
        /// 18701 to SendUnicast.
        /// </summary>
        private void sendRNCommand(string rn)
        {
            _r._m.rnl.SendUnicast(Encoding.UTF8.GetBytes(rn), _r.ip, 18700, 18701);
        }

        /// <summary>
        /// The chosen path is stored and shown; BL_PREPARE later passes it to bl_st.
        /// </summary>
        private void SelectFile(object sender, RoutedEventArgs e)
        {
            strFileName = _m.pic.openFile();
            currentFile.Text = strFileName;

        }

        /// <summary>
        /// Update click: checks that a file is chosen, queues BL1 to the unit and enters BL_INIT,
        /// which starts polling for bootloader mode.
        /// </summary>
        public void doUpdate(object sender, RoutedEventArgs e)
        {
            
            if (string.IsNullOrEmpty(strFileName))
            {
                MessageBox.Show("Please Select A Firmware File");
                return;
            }
            flashTrace.Text = "Getting Started...";
            _r._m.cmdQ.add2Q(_r, "BL1", 1, 0, null);
            bl_state_handler(BL_STATE_T.BL_INIT);
        }

        /// <summary>
        /// Polls every 2 seconds, queuing QC and calling itself without awaiting while the unit
        /// still reports App. Once the mode changes, it waits 2 more seconds and queues one last
        /// QC. For a unit that leaves App at 5 seconds, QC goes out at 2 and 4 seconds, the change
        /// is seen at 6, and a final QC follows at 8.
        /// </summary>
        private async Task task_check_for_bootloader_ready()
    {
            await Task.Delay(2000);
            if (_r.run_mode == "App")
            {
                _r._m.cmdQ.add2Q(_r, "QC", 1, 0, null);
                task_check_for_bootloader_ready();
                return;
            }
            else
            {
                await Task.Delay(2000);
                _r._m.cmdQ.add2Q(_r, "QC", 1, 0, null);
            };
        }

        private async Task task_check_for_bootloader_timeout()
        {
                var c = new CancellationTokenSource();
                // Swaps in the new source and cancels the old one in a single atomic step, so only
                // the newest loop can pass its check.
                Interlocked.Exchange(ref cts, c).Cancel();
                // Runs the wait on the thread pool so the UI thread is not blocked; if the token
                // is already cancelled, Task.Run does not start it.
                await Task.Run(() => resend_after_timeout(c.Token), c.Token);
        }

        /// <summary>
        /// The delay is a counted spin of up to 900 million iterations that breaks on cancellation,
        /// so its length depends on CPU speed rather than a fixed time.
        /// </summary>
        private async Task resend_after_timeout(CancellationToken token)
        {
            try {
                for (int i = 0; i < 900000000; i++)
                {
                    if (token.IsCancellationRequested)
                    { break; }
                };
                // The check runs on the dispatcher, so it sees _awaiting_ack and bl_st as the
                // reply handler left them. A resend arms another timer, so the frame keeps being
                // resent until an ack arrives or the timer is cancelled.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (_awaiting_ack && !token.IsCancellationRequested)
                    {
                        task_check_for_bootloader_timeout();
                        bl_st.re_send_v2_frame();
                        Console.WriteLine("must've got lost");
                    }
                }));
            }
            catch (Exception e) {
                Console.WriteLine("cancelled");
            }
                // Outside the try, a cancelled token ends the task as cancelled rather than
                // completed.
                token.ThrowIfCancellationRequested();

        }

        /// <summary>
        /// Only while updateinprogress is set, restarts the main window's command sequence from its
        /// first entry.
        /// </summary>
        private void restart(object sender, RoutedEventArgs e)
        {
            if (updateinprogress)
            {
                _m.pic.commandIndex = 0;
                _m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
            }
        }

        private void HelpMe_bt_fw_update(object sender, RoutedEventArgs e)
        {
            string topic = "btn44-fwupdate";
            // Reuses an open help window named HelpMe, restoring it and moving it to the
            // firmware-update topic; otherwise it opens a new one on that topic.
            var w = Application.Current.Windows.OfType<GarroTro.HelpForm>().Where(h => h.Name.Equals("HelpMe")).FirstOrDefault();
            if (w == null)
            {
                var wx = new GarroTro.HelpForm(_m, topic);
                wx.Show();
            }
            else
            {
                w.Activate();
                w.ProcessHelpMenu(topic);
                w.HelpTopic(topic);
                w.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// The send_bl_* methods share one pattern: a header, command frames with a one-byte zero
        /// payload, the first _ptr bytes of the builder's buffer copied into an array of exact
        /// length, and a send to the unit on port 18700 through a listener disposed right after.
        /// This one packs two frames into one packet.
        /// </summary>
        private void send_bl_init(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f17, data);
            _pkt.add_cmd_frame(0x2f18, data);

            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }
        /// <summary>
        /// Run-app command 0x2f00, sent at the end of a successful update; v2_handler has no case
        /// for a reply to it.
        /// </summary>
        private void send_bl_run_app(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f00, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }

        /// <summary>
        /// Requests the properties that return as 0xaf17.
        /// </summary>
        private void send_bl_report_arch(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];
            _pkt.add_cmd_frame(0x2f17, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }

        /// <summary>
        /// Partition status request, answered by 0xaf1b.
        /// </summary>
        private void send_bl_get_part_status(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];
            _pkt.add_cmd_frame(0x2f1b, data);

            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }
        
        /// <summary>
        /// App hash request, sent after flashing and on 0xaf0b; the reply is 0xaf02.
        /// </summary>
        private void send_bl_hash_app(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f02, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }

        /// <summary>
        /// Backup hash request; a 0xaf03 reply leads to a backup erase.
        /// </summary>
        private void send_bl_hash_bak(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f03, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }
        /// <summary>
        /// Save-hash command; its 0xaf0d reply triggers the restart.
        /// </summary>
        private void send_bl_save_hash(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f0d, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }
        /// <summary>
        /// Save-app command, answered by 0xaf06.
        /// </summary>
        private void send_bl_save_app(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f06, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }

        /// <summary>
        /// App erase command; its 0xaf08 reply starts flashing.
        /// </summary>
        private void send_bl_erase_app(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f08, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }

        /// <summary>
        /// Backup erase command, answered by 0xaf09.
        /// </summary>
        private void send_bl_erase_bak(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder _pkt = new WpfApp1.rn_v2_packet_builder();
            _pkt.build_header();
            byte[] data = new byte[1];

            _pkt.add_cmd_frame(0x2f09, data);
            var pkt = new byte[_pkt._ptr];
            Array.Copy(_pkt._raw_cmd, 0, pkt, 0, _pkt._ptr);

            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(pkt, _r.ip, 18700);
            _mdns.Dispose();
        }

        /// <summary>
        /// Sends the backup erase without changing bl_state, so its 0xaf09 reply continues the flow
        /// only if bl_state is already BL_BAK_ERASE.
        /// </summary>
        private void BL_Refresh(object sender, RoutedEventArgs e)
        {
            send_bl_erase_bak(sender, e);
        }

        /// <summary>
        /// Removes both handlers added in the constructor, so later replies and updates no longer
        /// reach this control.
        /// </summary>
        private void close_me(object sender, RoutedEventArgs e)
        {
            _r.rnV2Received -= v2_handler;
            _r.bootloaderUpdated -= handle_message;
        }

    }
}
