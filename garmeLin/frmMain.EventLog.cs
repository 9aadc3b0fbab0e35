/*
 * Resets the form's shared power readings and relay states, and fills the event list from the
 * SQLite log. updateMessages reverses the stored order and drops entries without a known type. It
 * numbers the shown rows from the count downward and adds each row through Invoke between
 * BeginUpdate and EndUpdate. It runs when the form loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace garmeLin
{
public partial class frmMain : Form
{
	/// <summary>
	/// Every reading goes back to the text "0.0", except outputLoad, which is set to "0".
	/// </summary>
	private void ResetData() {
		Global.curInfo.inputVoltage 					= "0.0";
		Global.curInfo.inputVoltage_L1 					= "0.0";
		Global.curInfo.inputVoltage_L2	 				= "0.0";
		Global.curInfo.inputVoltage_L3 					= "0.0";
		Global.curInfo.inputLineVoltage_L1L2 			= "0.0";
		Global.curInfo.inputLineVoltage_L2L3		 	= "0.0";
		Global.curInfo.inputLineVoltage_L3L1 			= "0.0";
		Global.curInfo.inputBypassVoltage_L1 			= "0.0";
		Global.curInfo.inputBypassVoltage_L2 			= "0.0";
		Global.curInfo.inputBypassVoltage_L3 			= "0.0";
		Global.curInfo.inputBypassLineVoltage_L1L2 		= "0.0";
		Global.curInfo.inputBypassLineVoltage_L2L3 		= "0.0";
		Global.curInfo.inputBypassLineVoltage_L3L1 		= "0.0";
		Global.curInfo.inputFrenq 			         	= "0.0";
		Global.curInfo.outputVoltage 					= "0.0";
		Global.curInfo.outputVoltage_L1 				= "0.0";
		Global.curInfo.outputVoltage_L2 				= "0.0";
		Global.curInfo.outputVoltage_L3 				= "0.0";
		Global.curInfo.outputLineVoltage_L1L2 			= "0.0";
		Global.curInfo.outputLineVoltage_L2L3 			= "0.0";
		Global.curInfo.outputLineVoltage_L3L1 			= "0.0";
		Global.curInfo.outputFrenq 			         	= "0.0";
		Global.curInfo.outputCurrent_Sum 			    = "0.0";
		Global.curInfo.outputCurrent_L1 			    = "0.0";
		Global.curInfo.outputCurrent_L2 				= "0.0";
		Global.curInfo.outputCurrent_L3 			    = "0.0";
		Global.curInfo.outputLoad 			         	= "0";
		Global.curInfo.outputLoad_Avg 			        = "0.0";
		Global.curInfo.outputLoad_L1 			        = "0.0";
		Global.curInfo.outputLoad_L2 			        = "0.0";
		Global.curInfo.outputLoad_L3 			        = "0.0";
		Global.curInfo.batteryPlusVoltage 			    = "0.0";
		Global.curInfo.temperature		 			    = "0.0";

		// A chained assignment, so both relays get "NA".
		Global.curRelays.s_relay1						= Global.curRelays.s_relay2						= "NA";

	}
	private void updateMessages()
	{
	    bool isUpdating = false;// BeginUpdate выполнен, EndUpdate нужен и при ошибке
	    try
        {
            List<appMessage> curAppMessages 	= new List<appMessage>();
	        List<appMessage> listMessages	 	= new List<appMessage>();

            curAppMessages = sqliteHelper.getMessages();

			// Each list change goes through Invoke so that it runs on the thread that owns the
			// control, even when this method is called from elsewhere.
			this.Invoke(new MethodInvoker(delegate () {
				listViewMessages.BeginUpdate();
				isUpdating = true;
				listViewMessages.Items.Clear();
			}));

            // The empty case returns here because the do-while below indexes before it tests. With
            // no messages it would read index -1.
            if (curAppMessages.Count == 0)
            {
				this.Invoke(new MethodInvoker(delegate () {
					listViewMessages.EndUpdate();
				}));
				return;
            }

            Int32 i 	= 1;
            Int32 iImg 	= 0;
            string strMessage = "";

            i = curAppMessages.Count;

            // Copies the messages in reverse. For 3 stored items A, B, C, listMessages becomes C,
            // B, A.
            do
            {
                i--;
                listMessages.Add(curAppMessages[i]);
            }
            while (i != 0);

            // Row numbers start at the total count and fall by one per shown row. A skipped entry
            // uses up no number, so the shown numbers stay gapless.
            i = listMessages.Count;

            foreach (appMessage item in listMessages)
            {
                // Messages take the form "TYPE:text". The text is rebuilt with its colons for up
                // to four parts, so "ALARM:Overload:L1" gives "Overload:L1".
                string[] arrMessage = item.msg.Split(':');

                string text;
                switch (arrMessage.Length)
                {
                    // Split always returns at least one element, and an entry with no colon has no
                    // text, so it is skipped.
                    case 0: continue;
                    case 1: continue;
                    case 2: text = arrMessage[1]; break;
                    case 3: text = arrMessage[1] + ":" + arrMessage[2]; break;
                    case 4: text = arrMessage[1] + ":" + arrMessage[2] + ":" + arrMessage[3]; break;
                    default: text = arrMessage[1]; break;
                }

			        // The type is matched without regard to case. iImg picks the severity icon: 0
			        // for normal or cancelled, 1 for a warning, 2 for an alarm.
			        switch (arrMessage[0].ToUpper()) {
			        	case "MSG":
					    case "MODE":
						    strMessage = text;
						    iImg = 0;
						    break;
		        		case "WARNING":
						    strMessage = text;
						    iImg = 1;
						    break;
		        		case "ALARM":
						    strMessage = text;
						    iImg = 2;
						    break;
		        		case "WARNING OFF" :
						    strMessage = "Отмена:" + text;
						    iImg = 0;
						    break;
		        		case "ALARM OFF":
					        strMessage = "Отмена аварии:" + text;
						    iImg = 0;
						    break;
		        		// Unknown types are dropped and do not use up a row number.
		        		default:
						    continue;
			        }
                // pubDate holds a Windows file time, which is shown as local time.
                DateTime tm = DateTime.FromFileTime(item.pubDate);
                // The first column is left empty and shows only the icon.
                ListViewItem listItem = new ListViewItem(new string[] {
					"", 
					i.ToString(), 
					strMessage, 
					tm.ToString("HH:mm:ss dd.MM.yyyy")
				}, iImg);
				this.Invoke(new MethodInvoker(delegate () {
					listViewMessages.Items.Add(listItem);
				}));
					i--;
            }
			this.Invoke(new MethodInvoker(delegate () {
				listViewMessages.EndUpdate();
			}));
	    }
	    catch (Exception ex)
	    {
		        // The full exception goes to the debug log, and only its message goes to the error
		        // log.
		        Log.debugInfo("App.updateMessages - " + ex.ToString());
                Log.logError("Ошибка чтения журнала событий: " + ex.Message);
	        try {
	            if (isUpdating) this.Invoke(new MethodInvoker(delegate () { listViewMessages.EndUpdate(); }));
	        } catch { }
	    }
	}

	private void labelWorkMode_Click(object sender, System.EventArgs e)
	{

	}

	private void pictureBoxConnection_Click(object sender, System.EventArgs e)
	{

	}

	private void frmMain_Load(object sender, System.EventArgs e)
	{
		updateMessages();
    }
	private void timerService_Tick(object sender, System.EventArgs e)
	{
       
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
		if (disposing) {
			private_fonts.Dispose();
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pFont);
			pFont = IntPtr.Zero;
		}
	}
	
}
}
