/*
 * Drives a firmware update of a remote unit through its bootloader, from picking the file to the
 * final reboot. doUpdate builds the flash helper and queues a text command. After that, each reply
 * packet raised by the unit's rnV2Received event is handled on the UI thread by v2_handler, which
 * logs progress and asks bl_state_handler for the next step. bl_state_handler checks the shared
 * bl_state field and sends the matching bootloader packet to the unit on port 18700. The steps run
 * in this order: erase the backup partition, save the app, erase the app, stream hex blocks with
 * per-line acknowledgements, compare hashes, save the hash, then restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Newtonsoft.Json;
using WpfApp1;
using GarroTro;

using GalnoTor;
using Renci.SshNet;
using System.Collections.Concurrent;



namespace WpfApp3
{
	/// <summary>
	/// Interaction logic for btn44update_2.xaml
	/// </summary>
	public partial class BTN44Updater_2 : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Flash helper for the current run. doUpdate replaces it on each run, and the reply
		/// handler reads it for progress counters and the local hash.
		/// </summary>
		public Boot_flash_utility_st bl_st;

		/// <summary>
		/// Number of hex lines sent per block. It is also how many 0xAF0A acknowledgements are
		/// counted before the next block is sent.
		/// </summary>
		public int flash_block_size = 6;

		MainWindow _m;
		public RemoteUnit _r;

		public string strFileName = null;

		public int lineno;
		public int maxlineno;
		public int curline;



		bool flash_in_progress = false;


		public enum BL_STATE_T
		{
			BL_IDLE,
			BL_READY,
			BL_HASH_APP,
			BL_HASH_BAK,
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
		};


		/// <summary>
		/// Current step of the update. bl_state_handler compares it with the requested step, so a
		/// reply that arrives in the wrong step sends nothing.
		/// </summary>
		public BL_STATE_T bl_state;

		public bool updateinprogress = false;
		/// <summary>
		/// Counts acknowledgements within the current block. It is reset to zero when flashing
		/// starts and after each full block.
		/// </summary>
		public int flash_ack_count;

		public string ticker = "";
		/// <summary>
		/// Trace text captured when firmware sending starts, so each acknowledgement rewrites one
		/// progress line instead of appending a new one.
		/// </summary>
		public string stat_text;


		public BTN44Updater_2(RemoteUnit r)
		{
			InitializeComponent();
			// Finds the main window on the UI thread; later calls use its command queue and file
			// picker.
			Application.Current.Dispatcher.Invoke(() =>
			{
				_m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
			});

			_r = r;

			// strFileName is still null here, so the box stays empty until SelectFile fills it.
			currentFile.Text = strFileName;

			// The subscription lasts until close_me removes it.
			_r.rnV2Received += v2_handler;

		}
		public void v2_handler(object sender, rn_v2_EventArgs e)
		{
			// The unit's event may be raised off the UI thread, so handling is queued to the
			// dispatcher before the trace box is touched.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				switch (e.V2_Command)
				{
					// Accepted only while idle, so a new run starts with the backup erase (the
					// 0x2F09 packet).
					case 0xAF01:
						{
							if (bl_state == BL_STATE_T.BL_IDLE)
							{
								flashTrace.Text += "Bootloader Ready" + Environment.NewLine;

								flashTrace.Text += "Erasing Bak Partition...";

								bl_state_handler(BL_STATE_T.BL_BAK_ERASE);
							}
							break;
						}
					case 0xAF02:
						{
							// The first 8 bytes of the reply are the hash the device computed. On
							// a mismatch the flash helper is closed and no further step is
							// requested.
							UInt64 hash = BitConverter.ToUInt64(e.Message, 0);
							if (hash == bl_st._partition_hash_local)
							{
								flashTrace.Text += "Verification Successful" + Environment.NewLine;
								flashTrace.Text += "Finishing up....";

								bl_state_handler(BL_STATE_T.BL_SAVE_HASH);
							}
							else
							{
								flashTrace.Text += "Verification Failed" + Environment.NewLine;
								bl_st.close();
							}
							break;
						}
					case 0xAF03:
						{
							// Takes effect only when bl_state is idle, because the backup-erase
							// step runs only from BL_IDLE.
							flashTrace.Text += "Bak Partition Hash Complete" + Environment.NewLine;

							flashTrace.Text += "Erasing Bak Partition...";

							bl_state_handler(BL_STATE_T.BL_BAK_ERASE);
							break;
						}
					case 0xAF09:
						{
							if (bl_state == BL_STATE_T.BL_BAK_ERASE || bl_state == BL_STATE_T.BL_IDLE)
							{

								flashTrace.Text += "Bak Partition Erased" + Environment.NewLine;

								flashTrace.Text += "Saving App Partition...";

								bl_state_handler(BL_STATE_T.BL_SAVE_APP);
							}
							break;
						}
					case 0xAF06: //   BLE_APP_SAVE_COMPLETE
						{
							if (bl_state == BL_STATE_T.BL_SAVE_APP)
							{
								flashTrace.Text += "App Saved" + Environment.NewLine;

								flashTrace.Text += "Erasing App Partition...";


								bl_state_handler(BL_STATE_T.BL_APP_ERASE);
							}
							break;
						}
					case 0xAF08:
						{
							if (bl_state == BL_STATE_T.BL_APP_ERASE)
							{
								flashTrace.Text += "App Erased" + Environment.NewLine;
								flashTrace.Text += "Sending Firmware...";

								stat_text = flashTrace.Text;

								bl_state_handler(BL_STATE_T.BL_FLASH_START);


								// Cleared after the first block goes out. This order still holds
								// because the next reply is handled on the UI thread only after
								// this handler returns.
								flash_ack_count = 0;
							}
							break;
						}
					case 0xAF0A: //  BLE_SINGLE_HEX_ACK_MORE
						{

							// Adds two characters per acknowledgement. Starting from empty, the
							// length reaches exactly 100 after 50 acknowledgements, and then the
							// dots start over.
							ticker = ticker + ". ";

							if (ticker.Length == 100)
								ticker = "";

							flashTrace.Text = stat_text + bl_st._current_line.ToString() + " / " + bl_st._max_line.ToString() + ticker;
							flash_ack_count = flash_ack_count + 1;

							// With a block size of 6, acknowledgements 1 to 5 only refresh the
							// text, and the sixth sends the next block.
							if (flash_ack_count == flash_block_size)
							{
								bl_state_handler(BL_STATE_T.BL_FLASHING);
								flash_ack_count = 0;
							}
							break;
						}
					case 0xAF0B: //  BLE_SINGLE_HEX_ACK_DONE:
						{
							flashTrace.Text += Environment.NewLine;
							flashTrace.Text += "Flashing Complete" + Environment.NewLine;

							flashTrace.Text += "Verifying Firmware...";

							// Asks the device to hash its app partition; the answer comes back as
							// 0xAF02.
							bl_state_handler(BL_STATE_T.BL_HASH_APP);

							break;
						}
					case 0xAF0D:
						{
							flashTrace.Text += "All Set" + Environment.NewLine;
							flashTrace.Text += "Rebooting Device...";

							// The flash helper is closed before the run-app packet goes out, which
							// ends the run.
							bl_st.close();
							bl_state_handler(BL_STATE_T.BL_RESTART);

							break;
						}


				}
			}));
		}



		/// <summary>
		/// Moves to the requested step and sends its command. Guarded steps act only when bl_state
		/// holds the expected previous step, so duplicate or late replies send nothing. Some steps
		/// leave bl_state as it is, including the hash and flashing steps.
		/// </summary>
		private void bl_state_handler(BL_STATE_T _bl_state_)
		{
			switch (_bl_state_)
			{
				case BL_STATE_T.BL_IDLE:
					{
						break;
					}
				case BL_STATE_T.BL_READY:
					{
						// Sends a text command through the main window's queue rather than a
						// direct packet.
						bl_state = BL_STATE_T.BL_HASH_APP;
						sendRNCommand("BL4");
						break;
					}
				case BL_STATE_T.BL_HASH_APP:
					{
						// send hash app command
						send_bl_hash_app(null, null);
						break;

					}
				case BL_STATE_T.BL_HASH_BAK:
					{
						// send hash bak command
						send_bl_hash_bak(null, null);

						break;
					}
				case BL_STATE_T.BL_APP_ERASE:
					{
						// send app erase command
						if (bl_state == BL_STATE_T.BL_SAVE_APP)
						{
							bl_state = BL_STATE_T.BL_APP_ERASE;
							send_bl_erase_app(null, null);
						}
						break;
					}
				case BL_STATE_T.BL_BAK_ERASE:
					{
						// send bak erase command
						if (bl_state == BL_STATE_T.BL_IDLE)
						{
							bl_state = BL_STATE_T.BL_BAK_ERASE;
							send_bl_erase_bak(null, null);
						}

						break;
					}



				case BL_STATE_T.BL_COPY_APP:
					{
						// send app to bak command

						bl_state = BL_STATE_T.BL_COPY_APP;
						sendRNCommand("BL6");
						break;
					}

				case BL_STATE_T.BL_RESTART:
					{
						// send restrt command
						bl_state = BL_STATE_T.BL_RESTART;
						send_bl_run_app(null, null);
						bl_state = BL_STATE_T.BL_RESTART;

						break;
					}

				case BL_STATE_T.BL_FLASH_START:
					{
						// curline is reset here, but the progress line is built from bl_st's own
						// counters.
						curline = 0;

						// Hex streaming is handed to the flash helper, with flash_block_size
						// passed as the block size.
						bl_st.send_hex_block_v2(flash_block_size);
						break;
					}


				case BL_STATE_T.BL_FLASHING:
					{
						bl_st.send_hex_block_v2(flash_block_size);
						break;
					}
				case BL_STATE_T.BL_FLASHING_DONE:
					{
						if (bl_state == BL_STATE_T.BL_FLASHING)
						{
							bl_state = BL_STATE_T.BL_FLASHING_DONE;
							Console.WriteLine("Yay!  Flashing done");
							sendRNCommand("BL4");
						}

						break;

					}
				case BL_STATE_T.BL_SAVE_APP:
					{
						// Uses the same guard as the 0xAF09 reply. In any other state only a
						// console line is written.
						if (bl_state == BL_STATE_T.BL_BAK_ERASE || bl_state == BL_STATE_T.BL_IDLE)
						{
							bl_state = BL_STATE_T.BL_SAVE_APP;
							send_bl_save_app(null, null);
						}
						else
						{
							Console.WriteLine("Oops...");
						}

						break;
					}
				case BL_STATE_T.BL_SAVE_HASH:
					{
						{
							bl_state = BL_STATE_T.BL_SAVE_HASH;
							send_bl_save_hash(null, null);
						}

						break;
					}
				case BL_STATE_T.BL_COPY_BAK:
					{

						break;
					}
				case BL_STATE_T.BL_VERIFY:
					{

						break;
					}
			}

		}


		private void sendRNCommand(string rn)
		{
			// Text commands are queued together with the unit they target.
			_m.cmdQ.add2Q(_r, rn);
		}


		private void SelectFile(object sender, RoutedEventArgs e)
		{
			// doUpdate later refuses to start while this name is null or empty.
			strFileName = _m.pic.openFile();

			currentFile.Text = strFileName;
		}

		public void doUpdate(object sender, RoutedEventArgs e)
		{
			if (strFileName == null || strFileName == "")
			{
				MessageBox.Show("Please Select A Firmware File");
				return;
			}

			flashTrace.Text = "Initializing Bootloader...";
			// Resets the state to idle so the 0xAF01 and 0xAF09 replies of this run are accepted.
			bl_state = BL_STATE_T.BL_IDLE;

			bl_st = new Boot_flash_utility_st(_r, 0x08060000, 384 * 1024, strFileName);

			// "BL1" opens the exchange, and the device's 0xAF01 reply continues it.
			sendRNCommand("BL1");
			return;
		}

		private void restart(object sender, RoutedEventArgs e)
		{
			// Acts only while updateinprogress is set. It restarts the main window's command
			// sequence from its first entry.
			if (updateinprogress == true)
			{
				_m.pic.commandIndex = 0;
				_m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
			}


		}





		private void HelpMe_bt_fw_update(object sender, RoutedEventArgs e)
		{
			string helptopic = "btn44-fwupdate";
			// Reuses an open help window named "HelpMe" and points it at this topic; otherwise it
			// opens a new one.
			HelpForm findme = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

			if (findme == null)
			{
				HelpForm hf = new HelpForm(_m, helptopic);
				hf.Show();
			}
			else
			{
				findme.Activate();
				findme.ProcessHelpMenu(helptopic);
				findme.HelpTopic(helptopic);

				findme.WindowState = WindowState.Normal;
			}
			return;

		}




		/// <summary>
		/// Each send_bl_ method builds one packet the same way: a header, then one command frame
		/// with a one-byte zero payload. Only the first _ptr bytes of the builder's buffer are
		/// copied out, so only the filled part is sent. A short-lived mdnsListener sends the packet
		/// to the unit's address on port 18700 and is then disposed. Only the command code differs;
		/// 0x2F00 here runs the app.
		/// </summary>
		void send_bl_run_app(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F00, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}

		/// <summary>
		/// Command 0x2F02; the device answers with 0xAF02 carrying the hash.
		/// </summary>
		void send_bl_hash_app(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F02, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}
		/// <summary>
		/// Command 0x2F03; its 0xAF03 reply leads to the backup erase.
		/// </summary>
		void send_bl_hash_bak(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F03, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}
		/// <summary>
		/// Command 0x2F0D; the 0xAF0D reply triggers the restart.
		/// </summary>
		void send_bl_save_hash(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F0D, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}
		/// <summary>
		/// Command 0x2F06, answered by 0xAF06.
		/// </summary>
		void send_bl_save_app(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F06, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}

		/// <summary>
		/// Command 0x2F08, answered by 0xAF08.
		/// </summary>
		void send_bl_erase_app(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F08, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}

		/// <summary>
		/// Command 0x2F09, answered by 0xAF09.
		/// </summary>
		void send_bl_erase_bak(Object sender, RoutedEventArgs e)
		{
			int FLASH_PORT = 18700;

			rn_v2_packet_builder p = new rn_v2_packet_builder();
			p.build_header();
			byte[] pbuf = new byte[1];
			p.add_cmd_frame(0x2F09, pbuf);

			Byte[] data = new byte[p._ptr];
			Array.Copy(p._raw_cmd, 0, data, 0, p._ptr);
			mdnsListener ml2 = new mdnsListener(_r.ip, FLASH_PORT, false, "");
			ml2.sendBytes(data, _r.ip, FLASH_PORT);
			ml2.Dispose();
		}

		private void BL_Refresh(object sender, RoutedEventArgs e)
		{
			// Sends the backup erase directly, skipping the guard in bl_state_handler and leaving
			// bl_state unchanged. The 0xAF09 reply continues the chain only if the state is idle
			// or backup-erase.
			send_bl_erase_bak(sender, e);
		}

		private void close_me(object sender, RoutedEventArgs e)
		{
			// Stops this control from handling replies; otherwise the unit's event keeps calling
			// v2_handler.
			_r.rnV2Received -= v2_handler;
		}

	}
}
