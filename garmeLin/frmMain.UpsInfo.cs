/*
 * Turns UPS status replies into shared Global state and into what the main form shows. parseInfo
 * identifies the model from the info reply, handing generic strings to parseOldModels, and picks
 * the picture. parserNom then uses the identified model to fill the allowed ranges for eco mode
 * and bypass from the Global tables. parseRawMode tracks the one-letter work mode, tells the
 * shutdown and battery-test managers when it changes and shows tray balloons. updateData copies
 * Global.curInfo and alarm counts from the message database into the labels.
 */
using System;
using System.Windows.Forms;
using garmeLin.Properties;
using garmeLin.Classes;

namespace garmeLin
{
  public partial class frmMain : Form
  {
    /// <summary>
    /// Handles a mode reply. mode must be non-empty because its first character is read at once.
    /// Change detection compares only that first character with Global._ups_mode, but the label
    /// switch below matches the whole string, so a longer string such as "PX" counts as a change
    /// and still shows as unknown.
    /// </summary>
    void parseRawMode(string mode)
    {
      string modeText = null;
      // A stored mode of '-' means no mode has been seen yet. This must be read before
      // Global._ups_mode is overwritten below, or the first reply could not be told apart from a
      // later change.
      bool bFirst = (Global._ups_mode == '-');
      bool bChanged = (mode[0] != Global._ups_mode);
      if (bChanged)
      {
        // Store the new mode before notifying the managers so that the value they receive and the
        // global agree.
        Global._ups_mode = mode[0];
        // Each manager is called in its own try block. A throw from the shutdown handler then
        // still lets the battery-test handler run, and the label and tray updates below still
        // happen.
        try
        {
          ShutdownManager.onUPSModeChange(Global._ups_mode);
        }
        catch (Exception er)
        {
          Log.debugError(er, "ShutdownManager.onUPSModeChange");
        }

        try
        {
          BatteryTestManager.onUPSModeChange(Global._ups_mode);
        }
        catch (Exception er)
        {
          Log.debugError(er, "BatteryTestManager.onUPSModeChange");
        }
      }

      // Each known letter sets two texts: a short one kept in curInfo and shown in the tray, and a
      // "Режим: …" one for the form label.
      switch (mode)
      {
        case "P":
          modeText = "Включен";
          this.setLabelWorkMode("Режим: включен");
          break;
        case "S":
          modeText = "Режим ожидания";
          this.setLabelWorkMode("Режим: ожидание");
          break;
        case "Y":
          modeText = "Работа по встроенной обводной цепи";
          this.setLabelWorkMode("Режим: работа по встроенной обводной цепи");
          break;
        case "L":
          modeText = "Дежурный режим";
          this.setLabelWorkMode("Режим: дежурный");
          break;
        case "B":
          modeText = "Автономный режим";
          this.setLabelWorkMode("Режим: автономный");
          break;
        case "T":
          modeText = "Тестирование батареи";
          this.setLabelWorkMode("Режим: тестирование батареи");
          break;
        case "F":
          modeText = "Авария";
          this.setLabelWorkMode("Режим: авария");
          break;
        case "E":
          modeText = "Режим экономии энергии";
          this.setLabelWorkMode("Режим: экономии энергии");
          break;
        case "C":
          modeText = "Режим преобразователя частоты";
          this.setLabelWorkMode("Режим: преобразователя частоты");
          break;
        case "D":
          modeText = "Выключен";
          this.setLabelWorkMode("Режим: выключен");
          break;
        // An unrecognised mode is still stored as "Неизвестен", and setNoMode is called as well.
        default:
          this.setLabelWorkMode("Режим: неизвестен");
          modeText = "Неизвестен";
          setNoMode();
          break;
      }
      // Only the first reply or a real change raises a balloon, so a repeated identical mode
      // updates the status text silently. For example, "-" followed by "B" gives "Текущий режим",
      // then "B" again gives nothing, then "P" gives "Смена режима".
      if (modeText != null)
      {
        Global.curInfo.ups_status = modeText;
        if (bFirst)
        {
          this.notifyTrayIcon.ShowBalloonTip(2000, "Текущий режим", modeText, ToolTipIcon.Warning);
        }
        else if (bChanged)
        {
          this.notifyTrayIcon.ShowBalloonTip(2000, "Смена режима", modeText, ToolTipIcon.Warning);
        }
      }

      // This runs on every reply, whether or not the mode changed.
      updateMessages();
    }

    /// <summary>
    /// Control.Invoke runs the assignment on the form's UI thread and waits for it to finish, so
    /// this can be called from a non-UI thread. The form's window handle must already exist when it
    /// is called.
    /// </summary>
    void setLabelWorkMode(string mode)
    {
      this.Invoke((MethodInvoker)delegate ()
      {
        labelWorkMode.Text = mode;
      }
      );
    }

    /// <summary>
    /// Parses a nominal-rating reply. words[1] must hold at least four space-separated fields:
    /// field 0 is the nominal output voltage and field 3 the nominal frequency. Fewer fields leave
    /// everything unchanged. The model must already be known through parseInfo, because the table
    /// family chosen below depends on Global._model.
    /// </summary>
    void parserNom(string[] words)
    {
      if (words.Length < 2)
        return;
      string[] values = words[1].Split(new char[] { ' ' });
      if (values.Length < 4)
        return;
      // The voltage string picks the row of the eco-voltage table. A voltage not listed, such as
      // "210.0", falls back to row 0, the same row as "200.0". "230.0" gives row 3.
      int voltageIndex = 0;
      switch (values[0])
      {
        case "200.0": voltageIndex = 0; break;
        case "208.0": voltageIndex = 1; break;
        case "220.0": voltageIndex = 2; break;
        case "230.0": voltageIndex = 3; break;
        case "240.0": voltageIndex = 4; break;
      };
      Global.curParameters.nomOutputVoltage = StringFormat(values[0], (int)eFormatID.Integer);

      // A frequency of "50" or "50.0" picks row 0 and "60" or "60.0" picks row 1. Any other value
      // also falls back to row 0.
      int frequencyIndex = 0;
      switch (values[3])
      {
        case "50.0": case "50": frequencyIndex = 0; break;
        case "60.0": case "60": frequencyIndex = 1; break;
      };
      Global.curParameters.nomOutputFrenq = StringFormat(values[3], (int)eFormatID.Float1);

      // Each family of models copies six entries in min, default, max order, first for the lower
      // and then for the upper limit. The eco-voltage tables depend on both the voltage row and
      // the frequency row. The bypass-voltage tables are one-dimensional and do not depend on the
      // nominal voltage. A model not listed here leaves all limits at their earlier values.
      switch (Global._model)
      {
        case "1000":
        case "1000L":
        case "1000G":
        case "1000LG":
        case "1000RE":
        case "1500":
        case "1500L":
        case "1500RE":
        case "2000":
        case "2000L":
        case "2000RE":
        case "3000":
        case "3000L":
        case "3000RE":
          {
            Global.curParameters.nomOutputVoltage_min = "200";
            Global.curParameters.minEcoVoltage_min = Global.eco_volt_3000rx[voltageIndex, 0];
            Global.curParameters.minEcoVoltage_default = Global.eco_volt_3000rx[voltageIndex, 1];
            Global.curParameters.minEcoVoltage_max = Global.eco_volt_3000rx[voltageIndex, 2];
            Global.curParameters.maxEcoVoltage_min = Global.eco_volt_3000rx[voltageIndex, 3];
            Global.curParameters.maxEcoVoltage_default = Global.eco_volt_3000rx[voltageIndex, 4];
            Global.curParameters.maxEcoVoltage_max = Global.eco_volt_3000rx[voltageIndex, 5];
            Global.curParameters.minInputVoltage_min = Global.bypass_volt_3000rx[0];
            Global.curParameters.minInputVoltage_default = Global.bypass_volt_3000rx[1];
            Global.curParameters.minInputVoltage_max = Global.bypass_volt_3000rx[2];
            Global.curParameters.maxInputVoltage_min = Global.bypass_volt_3000rx[3];
            Global.curParameters.maxInputVoltage_default = Global.bypass_volt_3000rx[4];
            Global.curParameters.maxInputVoltage_max = Global.bypass_volt_3000rx[5];
            Global.curParameters.minInputFrenq_min = Global.bypass_freq_3000rx[frequencyIndex, 0];
            Global.curParameters.minInputFrenq_default = Global.bypass_freq_3000rx[frequencyIndex, 1];
            Global.curParameters.minInputFrenq_max = Global.bypass_freq_3000rx[frequencyIndex, 2];
            Global.curParameters.maxInputFrenq_min = Global.bypass_freq_3000rx[frequencyIndex, 3];
            Global.curParameters.maxInputFrenq_default = Global.bypass_freq_3000rx[frequencyIndex, 4];
            Global.curParameters.maxInputFrenq_max = Global.bypass_freq_3000rx[frequencyIndex, 5];
          }
          break;
        case "6000":
        case "6000L":
        case "6000G":
        case "6000LG":
        case "10000":
        case "10000L":
        case "10000G":
        case "10000LG":
          {
            Global.curParameters.nomOutputVoltage_min = "200";
            Global.curParameters.minEcoVoltage_min = Global.eco_volt_6000rx[voltageIndex, 0];
            Global.curParameters.minEcoVoltage_default = Global.eco_volt_6000rx[voltageIndex, 1];
            Global.curParameters.minEcoVoltage_max = Global.eco_volt_6000rx[voltageIndex, 2];
            Global.curParameters.maxEcoVoltage_min = Global.eco_volt_6000rx[voltageIndex, 3];
            Global.curParameters.maxEcoVoltage_default = Global.eco_volt_6000rx[voltageIndex, 4];
            Global.curParameters.maxEcoVoltage_max = Global.eco_volt_6000rx[voltageIndex, 5];
            Global.curParameters.minInputVoltage_min = Global.bypass_volt_6000rx[0];
            Global.curParameters.minInputVoltage_default = Global.bypass_volt_6000rx[1];
            Global.curParameters.minInputVoltage_max = Global.bypass_volt_6000rx[2];
            Global.curParameters.maxInputVoltage_min = Global.bypass_volt_6000rx[3];
            Global.curParameters.maxInputVoltage_default = Global.bypass_volt_6000rx[4];
            Global.curParameters.maxInputVoltage_max = Global.bypass_volt_6000rx[5];
            Global.curParameters.minInputFrenq_min = Global.bypass_freq_6000rx[frequencyIndex, 0];
            Global.curParameters.minInputFrenq_default = Global.bypass_freq_6000rx[frequencyIndex, 1];
            Global.curParameters.minInputFrenq_max = Global.bypass_freq_6000rx[frequencyIndex, 2];
            Global.curParameters.maxInputFrenq_min = Global.bypass_freq_6000rx[frequencyIndex, 3];
            Global.curParameters.maxInputFrenq_default = Global.bypass_freq_6000rx[frequencyIndex, 4];
            Global.curParameters.maxInputFrenq_max = Global.bypass_freq_6000rx[frequencyIndex, 5];
          }
          break;
        // The RE models use their own eco-voltage table but take the bypass-voltage and
        // bypass-frequency tables of the 6000/10000 family.
        case "6000RE":
        case "10000RE":
          {
            Global.curParameters.nomOutputVoltage_min = "208";
            Global.curParameters.minEcoVoltage_min = Global.eco_volt_6000re[voltageIndex, 0];
            Global.curParameters.minEcoVoltage_default = Global.eco_volt_6000re[voltageIndex, 1];
            Global.curParameters.minEcoVoltage_max = Global.eco_volt_6000re[voltageIndex, 2];
            Global.curParameters.maxEcoVoltage_min = Global.eco_volt_6000re[voltageIndex, 3];
            Global.curParameters.maxEcoVoltage_default = Global.eco_volt_6000re[voltageIndex, 4];
            Global.curParameters.maxEcoVoltage_max = Global.eco_volt_6000re[voltageIndex, 5];
            Global.curParameters.minInputVoltage_min = Global.bypass_volt_6000rx[0];
            Global.curParameters.minInputVoltage_default = Global.bypass_volt_6000rx[1];
            Global.curParameters.minInputVoltage_max = Global.bypass_volt_6000rx[2];
            Global.curParameters.maxInputVoltage_min = Global.bypass_volt_6000rx[3];
            Global.curParameters.maxInputVoltage_default = Global.bypass_volt_6000rx[4];
            Global.curParameters.maxInputVoltage_max = Global.bypass_volt_6000rx[5];
            Global.curParameters.minInputFrenq_min = Global.bypass_freq_6000rx[frequencyIndex, 0];
            Global.curParameters.minInputFrenq_default = Global.bypass_freq_6000rx[frequencyIndex, 1];
            Global.curParameters.minInputFrenq_max = Global.bypass_freq_6000rx[frequencyIndex, 2];
            Global.curParameters.maxInputFrenq_min = Global.bypass_freq_6000rx[frequencyIndex, 3];
            Global.curParameters.maxInputFrenq_default = Global.bypass_freq_6000rx[frequencyIndex, 4];
            Global.curParameters.maxInputFrenq_max = Global.bypass_freq_6000rx[frequencyIndex, 5];
          }
          break;
        // The three-phase names are the ones parseOldModels builds by appending " 3/1" or " 3/3".
        case "10000 3/1":
        case "10000G 3/1":
        case "10000L 3/1":
        case "10000LG 3/1":
        case "15000 3/1":
        case "15000G 3/1":
        case "15000L 3/1":
        case "15000LG 3/1":
        case "20000 3/1":
        case "20000G 3/1":
        case "20000L 3/1":
        case "20000LG 3/1":
        case "30000 3/1":
        case "30000G 3/1":
        case "30000L 3/1":
        case "30000LG 3/1":
        case "10000 3/3":
        case "10000G 3/3":
        case "10000L 3/3":
        case "10000LG 3/3":
        case "15000 3/3":
        case "15000G 3/3":
        case "15000L 3/3":
        case "15000LG 3/3":
        case "20000 3/3":
        case "20000G 3/3":
        case "20000L 3/3":
        case "20000LG 3/3":
        case "30000 3/3":
        case "30000G 3/3":
        case "30000L 3/3":
        case "30000LG 3/3":
          {
            Global.curParameters.nomOutputVoltage_min = "208";
            Global.curParameters.minEcoVoltage_min = Global.eco_volt_3ph_tx[voltageIndex, 0];
            Global.curParameters.minEcoVoltage_default = Global.eco_volt_3ph_tx[voltageIndex, 1];
            Global.curParameters.minEcoVoltage_max = Global.eco_volt_3ph_tx[voltageIndex, 2];
            Global.curParameters.maxEcoVoltage_min = Global.eco_volt_3ph_tx[voltageIndex, 3];
            Global.curParameters.maxEcoVoltage_default = Global.eco_volt_3ph_tx[voltageIndex, 4];
            Global.curParameters.maxEcoVoltage_max = Global.eco_volt_3ph_tx[voltageIndex, 5];
            Global.curParameters.minInputVoltage_min = Global.bypass_volt_3ph_tx[0];
            Global.curParameters.minInputVoltage_default = Global.bypass_volt_3ph_tx[1];
            Global.curParameters.minInputVoltage_max = Global.bypass_volt_3ph_tx[2];
            Global.curParameters.maxInputVoltage_min = Global.bypass_volt_3ph_tx[3];
            Global.curParameters.maxInputVoltage_default = Global.bypass_volt_3ph_tx[4];
            Global.curParameters.maxInputVoltage_max = Global.bypass_volt_3ph_tx[5];
            Global.curParameters.minInputFrenq_min = Global.bypass_freq_3ph_tx[frequencyIndex, 0];
            Global.curParameters.minInputFrenq_default = Global.bypass_freq_3ph_tx[frequencyIndex, 1];
            Global.curParameters.minInputFrenq_max = Global.bypass_freq_3ph_tx[frequencyIndex, 2];
            Global.curParameters.maxInputFrenq_min = Global.bypass_freq_3ph_tx[frequencyIndex, 3];
            Global.curParameters.maxInputFrenq_default = Global.bypass_freq_3ph_tx[frequencyIndex, 4];
            Global.curParameters.maxInputFrenq_max = Global.bypass_freq_3ph_tx[frequencyIndex, 5];
          }
          break;
      };
    }

    /// <summary>
    /// Builds a model name from the fields of a generic info string. Field 1 is the power in
    /// digits, field 0 holds letter flags and field 3 is the phase layout. For example, power
    /// "10000", 'L' in field 0 with no 'G', a capacity product of 36 and field 3 "3/1" give
    /// "10000LG 3/1". The suffixes are appended in this order, L then G then phases, because that
    /// is how the keys in parserNom and parseInfo are spelled.
    /// </summary>
    void parseOldModels(string[] models)
    {
      Global._model = models[1];
      // If parsing fails, int.TryParse sets Global._power to 0. The model string is still used as
      // it stands.
      if (!int.TryParse(models[1], out Global._power))
      {
        Log.debugInfo("Не удалось разобрать мощность: " + models[1]);
      }

      if (models[0].IndexOf('L') > -1)
      {
        Global._model += "L";
        // For the known names, the model switch in parseInfo later replaces this "L" with a family
        // type.
        Global._modelType = "L";
      }
      // An explicit 'G' flag wins. Without it, the G suffix is derived from the battery figures,
      // except for 1500 models, which skip that check.
      if (models[0].IndexOf('G') > -1)
      {
        Global._model += "G";
      }
      else if (Global._model.IndexOf("1500") < 0)
      {
        // This branch reads fields 6 and 7, so the string needs at least eight fields here.
        // Convert.ToInt32 throws on non-numeric text, and that exception propagates to parseInfo's
        // caller.
        int bus_capacity = Convert.ToInt32(models[6]); // номинальное рабочее напряженне на Bus BAT+ BAT-
        string[] s = models[7].Split('.'); //000   0 - AH, 00 - ампер-часы
        // Only the integer part of field 7 counts. For example, field 6 "12" and field 7 "3.0"
        // give 12 × 3 = 36, which adds "G". A product of 24 adds nothing.
        bus_capacity = bus_capacity * Convert.ToInt32(s[0]);
        if (bus_capacity == 36)
        {
          Global._model += "G";
        }
      }
      // Phase counts are always set here. Any value other than "3/3" or "3/1" means single phase
      // in and out.
      if (models[3] == "3/3")
      {
        Global._model += " 3/3";
        Global.input_phase = 3;
        Global.output_phase = 3;
      }
      else if (models[3] == "3/1")
      {
        Global._model += " 3/1";
        Global.input_phase = 3;
        Global.output_phase = 1;
      }
      else
      {
        Global.input_phase = 1;
        Global.output_phase = 1;
      }

    }

    /// <summary>
    /// Handles an info reply. It identifies the model and phase layout, stores them in Global and
    /// updates the model picture. words must hold at least two elements.
    /// </summary>
    void parseInfo(string[] words)
    {
      // The value 2 in these flags is preserved, and any other value becomes 1. They are set
      // before the duplicate check so that every info reply counts, even when the model is
      // unchanged.
      if (Global.paramUpdated != 2) Global.paramUpdated = 1;
      if (Global.connect != 2) Global.connect = 1;

      // An identical raw string was already fully processed, so the model parsing and the image
      // update are skipped.
      if (words[1] == _lastModel) return;

      string[] models = words[1].Split(' ');

      if (models.Length < 1 || models[0].Length == 0)
        return;
      string model = "";
      // Strings that start with 'O' or 'G' are matched by their exact first field to fixed RE
      // names and powers. An unmatched code leaves model empty, so it may still go through
      // parseOldModels below. An unmatched 'O' code still gets type "RE".
      if (models[0][0] == 'O')
      {
        switch (models[0])
        {
          case "OLHV1K0":
            model = "1000RE";
            Global._power = 1000;
            Global._modelType = "RE";
            break;
          case "OLHV1K5":
            model = "1500RE";
            Global._power = 1500;
            Global._modelType = "RE";
            break;
          case "OLHV2K0":
            model = "2000RE";
            Global._power = 2000;
            Global._modelType = "RE";
            break;
          case "OLHV3K0":
            model = "3000RE";
            Global._power = 3000;
            Global._modelType = "RE";
            break;
        };
        Global._modelType = "RE";
      }
      else if (models[0][0] == 'G')
      {
        switch (models[0])
        {
          case "G2-6KL":
          case "G2-6K":
            model = "6000RE";
            Global._power = 6000;
            Global._modelType = "RE";
            break;
          case "G2-10KL":
          case "G2-10K":
            model = "10000RE";
            Global._power = 10000;
            Global._modelType = "RE";
            break;
        };
      }
      // For a matched RE code the phases default to 1/1 and are overridden only when a fourth
      // field says "3/3" or "3/1". The model name itself gets no phase suffix.
      if (model != "")
      {
        Global._model = model;
        Global.input_phase = 1;
        Global.output_phase = 1;
        if (models.Length >= 4)
        {
          if (models[3] == "3/3")
          {
            Global.input_phase = 3;
            Global.output_phase = 3;
          }
          else if (models[3] == "3/1")
          {
            Global.input_phase = 3;
            Global.output_phase = 1;
          }
        }
      }
      else if (models.Length >= 4)
      {
        this.parseOldModels(models);
      }

      // This is recorded only after parsing succeeds. If parseOldModels throws, the same string is
      // parsed again on the next reply instead of being skipped.
      this._lastModel = words[1];
      // The final name picks the picture and the model type. RE names keep the "RE" type set
      // above. An unknown name clears the picture and keeps whatever _modelType already held.
      switch (Global._model)
      {
        case "1000":
          {
            setModelImage(Resources._1000rbx);
            Global._modelType = "RBX";
          }
          break;
        case "1000L":
          {
            setModelImage(Resources._1000rx);
            Global._modelType = "RX";
          }
          break;
        case "1000LG":
        case "1000G":
          {
            setModelImage(Resources._1000tg);
            Global._modelType = "TG";
          }
          break;

        case "1000RE":
          {
            setModelImage(Resources._1000re);
          }
          break;
        case "1500":
          {
            setModelImage(Resources._1500rbx);
            Global._modelType = "RBX";
          }
          break;
        case "1500L":
          {
            setModelImage(Resources._1500rx);
            Global._modelType = "RX";
          }
          break;
        case "1500RE":
          {
            setModelImage(Resources._1500re);
          }
          break;
        case "2000":
          {
            setModelImage(Resources._2000rbx);
            Global._modelType = "RBX";
          }
          break;
        case "2000L":
          {
            setModelImage(Resources._2000rx);
            Global._modelType = "RX";
          }
          break;
        case "2000RE":
          {
            setModelImage(Resources._2000re);
          }
          break;
        case "3000RE":
          {
            setModelImage(Resources._3000re);
          }
          break;
        case "3000":
          {
            setModelImage(Resources._3000rbx);
            Global._modelType = "RBX";
          }
          break;
        case "3000L":
          {
            setModelImage(Resources._3000rx);
            Global._modelType = "RX";
          }
          break;
        case "6000":
        case "6000L":
        case "6000G":
        case "6000LG":
          {
            setModelImage(Resources._6000rx);
            Global._modelType = "RX";
          }
          break;
        case "6000RE":
          {
            setModelImage(Resources._6000re);
          }
          break;
        case "10000":
        case "10000L":
        case "10000G":
        case "10000LG":
          {
            setModelImage(Resources._10000rx);
            Global._modelType = "RX";
          }
          break;
        case "10000RE":
          {
            setModelImage(Resources._10000re);
          }
          break;
        case "10000 3/1":
        case "10000G 3/1":
        case "10000L 3/1":
        case "10000LG 3/1":
          {
            setModelImage(Resources.ats1000031t);
            Global._modelType = "T";
          }
          break;
        case "15000 3/1":
        case "15000G 3/1":
        case "15000L 3/1":
        case "15000LG 3/1":
          {
            setModelImage(Resources.ats1500031t);
            Global._modelType = "T";
          }
          break;
        case "20000 3/1":
        case "20000G 3/1":
        case "20000L 3/1":
        case "20000LG 3/1":
          {
            setModelImage(Resources.ats2000031t);
            Global._modelType = "T";
          }
          break;
        case "30000 3/1":
        case "30000G 3/1":
        case "30000L 3/1":
        case "30000LG 3/1":
          {
            setModelImage(Resources.ats3000031t);
            Global._modelType = "T";
          }
          break;
        case "10000 3/3":
        case "10000G 3/3":
        case "10000L 3/3":
        case "10000LG 3/3":
          {
            setModelImage(Resources.ats1000033t);
            Global._modelType = "T";
          }
          break;
        case "15000 3/3":
        case "15000G 3/3":
        case "15000L 3/3":
        case "15000LG 3/3":
          {
            setModelImage(Resources.ats1500033t);
            Global._modelType = "T";
          }
          break;
        case "20000 3/3":
        case "20000G 3/3":
        case "20000L 3/3":
        case "20000LG 3/3":
          {
            setModelImage(Resources.ats2000033t);
            Global._modelType = "T";
          }
          break;
        case "30000 3/3":
        case "30000G 3/3":
        case "30000L 3/3":
        case "30000LG 3/3":
          {
            setModelImage(Resources.ats3000033t);
            Global._modelType = "T";
          }
          break;
        default:
          setModelImage(null);
          break;
      };

    }

    /// <summary>
    /// Like setLabelWorkMode, this marshals to the UI thread and waits. Passing null clears the
    /// picture.
    /// </summary>
    void setModelImage(System.Drawing.Image img)
    {
      this.Invoke((MethodInvoker)delegate ()
      {
        pictureBoxModel.Image = img;
      }
      );
    }

    /// <summary>
    /// Copies Global.curInfo into the labels. The controls are written directly, without Invoke, so
    /// this must run on the UI thread. Single-phase and three-phase labels are both filled on every
    /// call, whatever the phase layout of the model.
    /// </summary>
    void updateData()
    {
      try
      {
        labelInputVoltage.Text = Global.curInfo.inputVoltage + " В";
        labelInputFrenq.Text = Global.curInfo.inputFrenq + " Гц";
        labelOutputVoltage.Text = Global.curInfo.outputVoltage + " В";
        labelOutputFrenq.Text = Global.curInfo.outputFrenq + " Гц";
        labelPower.Text = Global.curInfo.outputLoad + " %";
        labelCurrent.Text = Global.curInfo.outputCurrent_Sum + " А";
        labelInputVoltage3Ph_L1.Text = Global.curInfo.inputVoltage_L1 + " В";
        labelInputVoltage3Ph_L2.Text = Global.curInfo.inputVoltage_L2 + " В";
        labelInputVoltage3Ph_L3.Text = Global.curInfo.inputVoltage_L3 + " В";
        labelInputLineVoltage3Ph_L1.Text = Global.curInfo.inputLineVoltage_L1L2 + " В";
        labelInputLineVoltage3Ph_L2.Text = Global.curInfo.inputLineVoltage_L2L3 + " В";
        labelInputLineVoltage3Ph_L3.Text = Global.curInfo.inputLineVoltage_L3L1 + " В";
        // The same input frequency, output frequency, load and current values feed both the
        // single-phase and the three-phase labels.
        labelInputFrequency3Ph.Text = Global.curInfo.inputFrenq + " Гц";

        labelOutputVoltage3Ph.Text = Global.curInfo.outputVoltage + " В";
        labelOutputFrequency3Ph.Text = Global.curInfo.outputFrenq + " Гц";
        labelOutputPower3Ph.Text = Global.curInfo.outputLoad + " %";
        labelOutputCurrent3Ph.Text = Global.curInfo.outputCurrent_Sum + " А";

        labelOutputVoltage3Ph_L1.Text = Global.curInfo.outputVoltage_L1 + " В";
        labelOutputVoltage3Ph_L2.Text = Global.curInfo.outputVoltage_L2 + " В";
        labelOutputVoltage3Ph_L3.Text = Global.curInfo.outputVoltage_L3 + " В";

        labelOutputLineVoltage3Ph_L1.Text = Global.curInfo.outputLineVoltage_L1L2 + " В";
        labelOutputLineVoltage3Ph_L2.Text = Global.curInfo.outputLineVoltage_L2L3 + " В";
        labelOutputLineVoltage3Ph_L3.Text = Global.curInfo.outputLineVoltage_L3L1 + " В";

        labelOutputFrequency3Ph_3.Text = Global.curInfo.outputFrenq + " Гц";

        labelOutputPower3Ph_Avg.Text = Global.curInfo.outputLoad_Avg + " %";
        labelOutputPower3Ph_L1.Text = Global.curInfo.outputLoad_L1 + " %";
        labelOutputPower3Ph_L2.Text = Global.curInfo.outputLoad_L2 + " %";
        labelOutputPower3Ph_L3.Text = Global.curInfo.outputLoad_L3 + " %";
        labelOutputCurrent3Ph_Sum.Text = Global.curInfo.outputCurrent_Sum + " А";
        labelOutputCurrent3Ph_L1.Text = Global.curInfo.outputCurrent_L1 + " А";
        labelOutputCurrent3Ph_L2.Text = Global.curInfo.outputCurrent_L2 + " А";
        labelOutputCurrent3Ph_L3.Text = Global.curInfo.outputCurrent_L3 + " А";

        labelInputBypassVoltage3Ph_L1.Text = Global.curInfo.inputBypassVoltage_L1 + " В";
        labelInputBypassVoltage3Ph_L2.Text = Global.curInfo.inputBypassVoltage_L2 + " В";
        labelInputBypassVoltage3Ph_L3.Text = Global.curInfo.inputBypassVoltage_L3 + " В";

        labelInputBypassLineVoltage3Ph_L1.Text = Global.curInfo.inputBypassLineVoltage_L1L2 + " В";
        labelInputBypassLineVoltage3Ph_L2.Text = Global.curInfo.inputBypassLineVoltage_L2L3 + " В";
        labelInputBypassLineVoltage3Ph_L3.Text = Global.curInfo.inputBypassLineVoltage_L3L1 + " В";

        labelInputBypassFrequency3Ph.Text = Global.curInfo.inputBypassFrenq + " Гц";

        // Chained assignment gives the single-phase label and the three-phase label the same text.
        labelBatteryVoltageP.Text = labelBatteryVoltageP3Ph.Text = Global.curInfo.batteryPlusVoltage + " В";
        labelTemperature.Text = labelTemperature3Ph.Text = Global.curInfo.temperature + " °C";

        // The total counts stored messages whose names start with "ALARM:" plus those that start
        // with "WARNING:". The counters below instead match one exact message name each, so the
        // names must match the stored text character for character.
        labelTotalAlarms.Text = (sqliteHelper.getCountMessagesByNameStarts("ALARM:") +
          sqliteHelper.getCountMessagesByNameStarts("WARNING:")).ToString();
        labelBatteryMode.Text = (sqliteHelper.getCountMessagesByName("WARNING:Автономный режим")).ToString();
        labelEPO.Text = (sqliteHelper.getCountMessagesByName("ALARM:Аварийное дистанционное отключение выхода (порт ЕРО)")).ToString();
        labelLowBatteryVoltage.Text = (sqliteHelper.getCountMessagesByName("ALARM:Низкий уровень заряда батареи")).ToString();
        labelOverload.Text = (sqliteHelper.getCountMessagesByName("ALARM:Перегрузка")).ToString();
        labelHighTemperature.Text = (sqliteHelper.getCountMessagesByName("ALARM:Перегрев")).ToString();
      }
      catch (Exception er)
      {
        // Any exception stops the update at the failing label, so later labels keep their old
        // text. The full exception goes to the debug log and only its message goes to the error
        // log.
        Log.debugInfo("App.updateData - " + er.ToString());
        Log.logError("Ошибка обновления данных: " + er.Message);
      }
    }
  }
}
