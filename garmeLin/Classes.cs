using System.Collections.Generic;

namespace garmeLin
{
  /// <summary>
  /// Текущие измерения ИБП (строки, готовые к выводу)
  /// </summary>
  public class upsInfo
  {
    public string ups_status = "";
    public string inputVoltage, inputFrenq, outputVoltage, outputFrenq, outputCurrent_Sum, outputLoad;
    public string batteryPlusVoltage, temperature;
    public string inputVoltage_L1, inputVoltage_L2, inputVoltage_L3;
    public string inputLineVoltage_L1L2, inputLineVoltage_L2L3, inputLineVoltage_L3L1;
    public string outputVoltage_L1, outputVoltage_L2, outputVoltage_L3;
    public string outputLineVoltage_L1L2, outputLineVoltage_L2L3, outputLineVoltage_L3L1;
    public string outputCurrent_L1, outputCurrent_L2, outputCurrent_L3;
    public string outputLoad_Avg, outputLoad_L1, outputLoad_L2, outputLoad_L3;
    public string inputBypassVoltage_L1, inputBypassVoltage_L2, inputBypassVoltage_L3;
    public string inputBypassLineVoltage_L1L2, inputBypassLineVoltage_L2L3, inputBypassLineVoltage_L3L1;
    public string inputBypassFrenq;
  }

  /// <summary>
  /// Состояние управляемых розеток: s_ - состояние, t_ - задержка
  /// </summary>
  public class upsRelay
  {
    public string s_relay1 = "NA", s_relay2 = "NA";
    public string t_relay1 = "0";
  }

  /// <summary>
  /// Параметры ИБП и их границы (_min, _default, _max)
  /// </summary>
  public class upsParameters
  {
    public int time_restart, time_sleep, time_wakeup;
    public string nomOutputVoltage = "", nomOutputVoltage_min = "", nomOutputFrenq = "";
    public string batnomV = "", batgrp = "", batcap = "", battime = "";
    public int batfullcapacity;
    public string minInputVoltage = "", minInputVoltage_min, minInputVoltage_default, minInputVoltage_max;
    public string maxInputVoltage = "", maxInputVoltage_min, maxInputVoltage_default, maxInputVoltage_max;
    public string minInputFrenq = "", minInputFrenq_min, minInputFrenq_default, minInputFrenq_max;
    public string maxInputFrenq = "", maxInputFrenq_min, maxInputFrenq_default, maxInputFrenq_max;
    public string minEcoVoltage = "", minEcoVoltage_min, minEcoVoltage_default, minEcoVoltage_max;
    public string maxEcoVoltage = "", maxEcoVoltage_min, maxEcoVoltage_default, maxEcoVoltage_max;
  }

  /// <summary>
  /// Параметры программы из таблицы config ("true"/"false")
  /// </summary>
  public class appConfig
  {
    public string allow_shutdown, allow_alarm, allow_bypass;
  }

  /// <summary>
  /// Флаги конфигурации ИБП (ответ QFLAG): изменения собираются в копии и применяются разом
  /// </summary>
  public class FlagStorage
  {
    private Dictionary<char, bool> flags = new Dictionary<char, bool>();
    private Dictionary<char, bool> copy = new Dictionary<char, bool>();

    public void SetFlagOnCopy(char flag, bool value)
    {
      copy[flag] = value;
    }

    public void applyCopy()
    {
      lock (this)
      {
        flags = new Dictionary<char, bool>(copy);
      }
    }

    public bool GetFlag(char flag)
    {
      lock (this)
      {
        bool value;
        return flags.TryGetValue(flag, out value) && value;
      }
    }
  }

  /// <summary>
  /// Запись журнала событий
  /// </summary>
  public struct appMessage
  {
    public int id;
    public string msg;
    public long pubDate;
  }
}

namespace garmeLin.Classes
{
  /// <summary>
  /// Число знаков после запятой для StringFormat
  /// </summary>
  public enum eFormatID
  {
    Integer = 0,
    Float1 = 1
  }
}
