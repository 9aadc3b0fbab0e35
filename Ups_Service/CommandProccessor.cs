/*
 * Tracks a UPS battery test and the acknowledged switch-off and relay commands, based on the
 * device's replies. ParseCommand reads each acknowledged command. S commands raise short-lived
 * flags that Action counts down, and T commands record the test method and arm a start timeout.
 * The mode, QGS and QWS handlers then move shared static state through start, waiting and end.
 * Outcomes go out as BATTEST codes through sendState, with text through sendMessages on most
 * paths, and each end path calls onTestStop last to reset all test state.
 */
using System;

namespace Ups_Service
{
    public static class CommandProccessor
    {		
        /// <summary>
        /// Countdowns behind the three command flags: a setter loads 1000, Action takes one off per
        /// call, and the getter reads true until zero, so a flag stays raised for 1000 Action
        /// calls.
        /// </summary>
        static int _cmdSwitchOff = 0;
        static int _cmdRelayOn = 0;
        static int _cmdRelayOff = 0;
		/// <summary>
		/// _testMethod is 1 for a bare T, 2 for TL and 3 for T with a number; _testTimeout is 0
		/// when idle and counts up from 1 while an acknowledged test has not started; _testState is
		/// 0 idle, 1 running, 2 after an acknowledged CT.
		/// </summary>
		static int _testMethod = 0;
		static int _testTimeout = 0;
		static int _testState = 0;
		static bool _lastFailBit = false;
		static bool _warnNoBattery, _warnBatError;
		/// <summary>
		/// Messages held back during a test; sendMessages sends them in this order: cleared
		/// warning, end message, new warning, mode change.
		/// </summary>
		static string msgMode = null, msgWarnOn = null, msgWarnOff = null;
		/// <summary>
		/// The two wait flags mean QGS already pointed to an outcome and a QWS reply should finish
		/// the test; _isModeChanged makes onQGSNoChange rerun onQGSChange on unchanged flags.
		/// </summary>
		static bool _waitQWSError, _waitQWSSuccess, _isModeChanged;
		/// <summary>
		/// 0 before any test message, 1 after the start message, 2 after the end messages, so
		/// neither repeats.
		/// </summary>
		static int _sendState;

		/// <summary>
		/// Sent as BATTEST:&lt;number&gt;, e.g. endNoBat goes out as BATTEST:12.
		/// </summary>
		public enum test_result : byte { 
			None = 0,
			beginAny = 1,
			begin10 = 2,
			beginFull = 3,
			beginUser = 4,
			endOk = 10,
			endError = 11,
			endNoBat = 12,
			endBatError = 13,
			canceled = 20
		}

        public static bool cmdSwitchOff
        {
            get
            {
                return _cmdSwitchOff > 0;
            }
            set
            {
                if (value)
                    _cmdSwitchOff = 1000;
                else
                    _cmdSwitchOff = 0;
            }
        }
        public static bool cmdRelayOn
        {
            get
            {
                return _cmdRelayOn > 0;
            }
            set
            {
                if (value)
                    _cmdRelayOn = 1000;
                else
                    _cmdRelayOn = 0;
            }
        }
        public static bool cmdRelayOff
        {
            get
            {
                return _cmdRelayOff > 0;
            }
            set
            {
                if (value)
                    _cmdRelayOff = 1000;
                else
                    _cmdRelayOff = 0;
            }
        }

        public static void Action()
        {
            try
            {
                if (_cmdSwitchOff > 0)
                    _cmdSwitchOff--;
                if (_cmdRelayOff > 0)
                    _cmdRelayOff--;
                if (_cmdRelayOn > 0)
                    _cmdRelayOn--;
            }
            catch (Exception ex) { Log.logError(ex, "CommandProccessor.Action"); }
        }

		static void onTestStop()
		{
			msgMode = null;
			msgWarnOn = null;
			msgWarnOff = null;

			_waitQWSError = _waitQWSSuccess = _isModeChanged = false;
			_testState = 0;
			_testTimeout = 0;
			_testMethod = 0;
			_sendState = 0;
		}

		/// <summary>
		/// A switch to T while idle starts the test, and another mode during a test is kept for the
		/// end messages; both return true, anything else false.
		/// </summary>
		public static bool onModeChanged(char newmode, string msgNewMode)
		{
			if (newmode == 'T')
			{
				if (_testState == 0)
				{
					onTestStarted();
					return true;
				}
			}
			else
			{
				if (_testState > 0)
				{
					msgMode = msgNewMode;
					_isModeChanged = true;
					return true;
				}
			}

			return false;
		}

		public static void onQGSNoChange(string flags)
		{
			// Starting from 1, the ninth unchanged QGS reply brings the pending timeout to 10 and
			// ends the test as endError.
			if (_testTimeout > 0)
			{
				_testTimeout++;
				if(_testTimeout >= 10)
				{
					sendState(test_result.endError);
					onTestStop();
				}
			}

			if(msgWarnOff != null)
			{
				sendToClientAndDB(msgWarnOff);
				msgWarnOff = null;
			}
			// The flags did not change, so a mode change during a test is rechecked against the
			// same flags.
			if(_isModeChanged)
			{
				_isModeChanged = false;
				onQGSChange(flags);
			}
		}
		
		/// <summary>
		/// Bits 0 and 55 set the warnings _testErrorMsg chooses from. A warning appearing during or
		/// awaiting a test is held and ends the test if QGS already failed; a clearing warning is
		/// held while idle, or ends the test as endOk when success was awaited. Returns true when
		/// the message is handled here.
		/// </summary>
		public static bool onQWSChange(int bit, bool on, string errorMessage)
		{
			if (bit == 0)
				_warnNoBattery = on;
			else if (bit == 55)
				_warnBatError = on;

			if (on)
			{
				if (_testState > 0 || _testTimeout > 0)
				{
					msgWarnOn = errorMessage;

					if(_waitQWSError)
					{
						sendState(_testErrorMsg());
						sendMessages(1);
						onTestStop();
					}

					return true;
				}
			}
			else
			{
				if (_testState == 0)
				{
					msgWarnOff = errorMessage;
					return true;
				}
				else if (_waitQWSSuccess)
				{
					msgWarnOff = errorMessage;
					sendState(test_result.endOk);
					sendMessages(1);
					onTestStop();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// onTestStop clears _waitQWSError, so the second branch cannot run after the first.
		/// </summary>
		public static void onQWS()
		{
            if (_waitQWSSuccess)
            {
                sendState(test_result.endOk);
				sendMessages(1);
                onTestStop();
            }
            if (_waitQWSError)
            {
                sendState(_testErrorMsg());
				sendMessages(1);
				onTestStop();
            }
        }

		/// <summary>
		/// No battery outranks battery error; with neither set the result is endError.
		/// </summary>
		static test_result _testErrorMsg()
		{
			if (_warnNoBattery)
				return test_result.endNoBat;
			else if (_warnBatError)
				return test_result.endBatError;
			
			return test_result.endError;
		}
		
		public static void onQGSChange(string flags)
		{
			if (flags.Length < 12)
			{
                Log.logError("Неверные флаги QGS:" + flags);
				return;
			}

			// Read before _lastFailBit is updated, so it is true only when index 10 turns to '1'
			// while idle; a repeated '1' does not trigger it again.
			bool _beginTestNow = false;
			if (_testState == 0 &&  flags[10] == '1' && !_lastFailBit)
				_beginTestNow =true;

			_lastFailBit = flags[10] == '1';

			// A '1' at index 7 starts the test; otherwise a running test is cancelled after CT,
			// fails on index 10, or awaits a QWS success on index 11.
			if(flags[7] == '1')
			{
				onTestStarted();
			}
			else
			{
				if(_testState != 0)
				{
					if(_testState == 2)
					{
						sendState(test_result.canceled);
						sendMessages(2);
						onTestStop();
					}
					else
					{
						if(flags[10] == '1')
						{
							onQGSError();
						}
						else if (flags[11] == '1')
						{
							//QGS успех, закончилась зарядка -> ждем QWS успех
							_waitQWSSuccess = true;
						}
					}
				}
				else
				{
					if(_beginTestNow)
					{
                        sendMessages(0);
                        onQGSError();
					}
				}

			}		
		}

		/// <summary>
		/// A known QWS warning ends the test at once, and a second failure while waiting ends it as
		/// endError. A first failure only arms _waitQWSError and stops the start timeout.
		/// </summary>
		static void onQGSError()
		{
			if(_warnBatError || _warnNoBattery)
			{
				sendMessages(1);
				sendState(_testErrorMsg());
				onTestStop();
			}
			else if(_waitQWSError)
			{
				sendMessages(1);
				sendState(test_result.endError);
				onTestStop();
			}
			else
			{
				_waitQWSError = true;
				_testTimeout = 0;
			}
		}

		/// <summary>
		/// With no T command pending (timeout 0) the start is reported as beginAny, else by
		/// _testMethod; zeroing _testTimeout stops the timeout in onQGSNoChange.
		/// </summary>
		static void onTestStarted()
		{
			if (_testState == 0)
			{
                _sendState = 0;
				if (_testTimeout <= 0 || _testMethod == 0)
					sendState(test_result.beginAny);
				else if (_testMethod == 1)
					sendState(test_result.begin10);
				else if (_testMethod == 2)
					sendState(test_result.beginFull);
				else if (_testMethod == 3)
					sendState(test_result.beginUser);

                 sendMessages(0);

				_testState = 1;
				_testTimeout = 0;

				_isModeChanged = _waitQWSSuccess = _waitQWSError = false;
			}
		}

		/// <summary>
		/// Acts only on commands answered with (ACK. An S followed by a digit or '.' and at least
		/// one more character counts as a timed switch-off.
		/// </summary>
		public static void ParseCommand(string cmd, string answer)
		{
			if (cmd.Length < 1)
				return;

			if(answer == "(ACK")
			{
				if (cmd[0] == 'S')
				{
					if (cmd == "SOFF")
					{
						cmdSwitchOff = true;
					}
					else if (cmd.Length > 2 && cmd[0] == 'S' && ((cmd[1] >= '0' && cmd[1] <= '9') || cmd[1] == '.'))
					{
						cmdSwitchOff = true;
					}
					else if (cmd == "SKON1")
					{
						cmdRelayOn = true;
					}
					else if (cmd == "SKOFF1")
					{
						cmdRelayOff = true;
					}
				}
				else if (cmd[0] == 'T')
				{
					// Each T variant resets _sendState so the new test gets its own start message.
					if (cmd.Length == 1)
					{
						_testMethod = 1;
						_testTimeout = 1;
						_sendState = 0;
					}
					else if (cmd[1] == 'L')
					{
						_testMethod = 2;
						_testTimeout = 1;
						_sendState = 0;
					}
					else if ((cmd[1] == '.') || (cmd[1] >= '0' && cmd[1] <= '9'))
					{
						_testMethod = 3;
						_testTimeout = 1;
						_sendState = 0;
					}
				}
				else if (cmd == "CT" && _testState == 1 )
				{
					_testState = 2;
				}
			}
		}

        public static string testMetodToMessage()
        {
            switch (_testMethod)
            {
                case 1:
                    return "WARNING:Начало 10-секундного тестирования батареи";
                case 2:
                    return "WARNING:Начало тестирования батареи до полного разряда";
                case 3:
                    return "WARNING:Начало тестирования батареи с заданной продолжительностью";
            }
            return "WARNING:Начало тестирования батареи";
        }

		static void sendToClientAndDB(string message)
		{
			ServiceAdapter.addMessage(message);
			SQLiteAdapter.InsertEvent(message);
		}

        /// <summary>
        /// Type 0 sends the start message once. Other types first send a start message that was
        /// never sent, then the end messages once, with 1 meaning finished and anything else
        /// cancelled. Held messages are cleared after sending.
        /// </summary>
        public static void sendMessages(int type)
        {
            if(type == 0)
            {
                if (_sendState == 0)
                {
                    sendToClientAndDB(testMetodToMessage());

                    if (msgWarnOff != null && msgWarnOff != "")
                    {
                        sendToClientAndDB(msgWarnOff);
                        msgWarnOff = null;
                    }

                    _sendState = 1;
                }
            }
            else
            {
                if (_sendState == 0)
                {
                    sendToClientAndDB(testMetodToMessage());
                    if (msgWarnOff != null && msgWarnOff != "")
                    {
                        sendToClientAndDB(msgWarnOff);
                        msgWarnOff = null;
                    }
                    _sendState = 1;
                }

                if(_sendState == 1)
                {
                    if (msgWarnOff != null && msgWarnOff != "")
                    {
                        sendToClientAndDB(msgWarnOff);
                        msgWarnOff = null;
                    }

                    if (type == 1)
                        sendToClientAndDB("MSG:Тестирование батареи завершено");
                    else
                        sendToClientAndDB("MSG:Отмена тестирования батареи");

                    if (msgWarnOn != null && msgWarnOn != "")
                    {
                        sendToClientAndDB(msgWarnOn);
                        msgWarnOn = null;
                    }
                    if (msgMode != null && msgMode != "")
                    {
                        sendToClientAndDB(msgMode);
                        msgMode = null;
                    }

                    _sendState = 2;
                }
            }
        }

		/// <summary>
		/// e.g. canceled is sent as BATTEST:20.
		/// </summary>
		public static void sendState(test_result result)
		{
			ServiceAdapter.addMessage("BATTEST:" + ((byte)result).ToString());
		}
   }
}
