/*
 * Static store of application-wide state: UPS model, type and power, current info, relay and
 * parameter objects, configuration, phase counts and per-model lookup tables of string values.
 * Program sets several of these fields before the forms start. isDisableRelay derives a yes/no
 * capability from the model, type, power and phase fields.
 */
namespace garmeLin
{
  public class Global
  {
    /// <summary>
    /// The private constructor means the class is used only through its static members.
    /// </summary>
    private Global() { }
    public static string _version = "1.2.3";
    public static string _appPath = "";
    /// <summary>
    /// Модель ИБП
    /// </summary>
    public static string _model = "1K";
    /// <summary>
    /// Мощность ИБП, в ВА
    /// </summary>
    public static int _power = 1000;
    /// <summary>
    /// Режим работы ИБП
    /// </summary>
    public static char _ups_mode = '-';
    /// <summary>
    /// Тип модели - X, RT, RX
    /// </summary>
    public static string _modelType = "";
    /// <summary>
    /// Флаг - спрашивать перед закрытием программы
    /// </summary>
    public static bool askOnClose = true;
    /// <summary>
    /// Текущее состояние информации
    /// </summary>
    public static upsInfo curInfo = new upsInfo();
    /// <summary>
    /// Текущее состояние реле
    /// </summary>
    public static upsRelay curRelays = new upsRelay();
    /// <summary>
    /// Текущее состояние параметров ИБП
    /// </summary>
    public static upsParameters curParameters = new upsParameters();
    /// <summary>
    /// Текущее значение флага конфигурации
    /// </summary>
    public static FlagStorage curConfigFlag = new FlagStorage();
    /// <summary>
    /// Параметры из конфигурационного файла;
    /// </summary>
    public static appConfig Config = new appConfig();

    private enum state
    {
      Init,
      Work
    };

    /// <summary>
    /// Model-specific tables are kept as strings: each eco_volt table has five rows of six values,
    /// each bypass_freq table two rows of six, and each bypass_volt array six values.
    /// </summary>
    public static string[,] eco_volt_3000rx = {
            { "176", "188", "193", "207", "212", "224" },
            { "184", "196", "201", "215", "220", "232" },
            { "196", "208", "213", "227", "232", "244" },
            { "206", "218", "223", "237", "242", "254" },
            { "216", "228", "233", "247", "252", "264" }
        };
    public static string[,] eco_volt_6000re = {
            { "176", "188", "193", "207", "212", "224" },
            { "185", "197", "201", "215", "219", "231" },
            { "197", "209", "213", "227", "231", "243" },
            { "207", "219", "223", "237", "241", "253" },
            { "217", "229", "233", "247", "251", "263" }
        };
    public static string[,] bypass_freq_3000rx = {
            { "45.0", "47.0", "49.0", "51.0", "53.0", "55.0" },
            { "55.0", "57.0", "59.0", "61.0", "63.0", "65.0" }
        };
    public static string[] bypass_volt_3000rx = { "170", "170", "220", "230", "264", "264" };

    /// <summary>
    /// The 6000rx and 3ph_tx tables match each other entry for entry, in all three kinds.
    /// </summary>
    public static string[,] eco_volt_6000rx = {
            { "176", "189", "189", "211", "211", "224" },
            { "184", "197", "197", "219", "219", "232" },
            { "196", "209", "209", "231", "231", "244" },
            { "206", "219", "219", "241", "241", "254" },
            { "216", "229", "229", "251", "251", "264" }
        };
    public static string[,] bypass_freq_6000rx = {
            { "46.0", "46.0", "49.0", "51.0", "54.0", "54.0" },
            { "56.0", "56.0", "59.0", "61.0", "64.0", "64.0" }
        };
    public static string[] bypass_volt_6000rx = { "110", "110", "209", "231", "264", "276" };

    public static string[,] eco_volt_3ph_tx = {
            { "176", "189", "189", "211", "211", "224" },
            { "184", "197", "197", "219", "219", "232" },
            { "196", "209", "209", "231", "231", "244" },
            { "206", "219", "219", "241", "241", "254" },
            { "216", "229", "229", "251", "251", "264" }
        };
    public static string[,] bypass_freq_3ph_tx = {
            { "46.0", "46.0", "49.0", "51.0", "54.0", "54.0" },
            { "56.0", "56.0", "59.0", "61.0", "64.0", "64.0" }
        };
    public static string[] bypass_volt_3ph_tx = { "110", "110", "209", "231", "264", "276" };

    /// <summary>
    /// Main resets both phase counts and the two counters below to 0 before the forms run; while
    /// the phases stay at 0, the three-phase test in isDisableRelay cannot pass.
    /// </summary>
    public static int input_phase = 0;
    public static int output_phase = 0;
    public static uint connect = 0;
    public static uint paramUpdated = 0;

    /// <summary>
    /// Проверка ИБП на возможность удалённого отключения при работе в резерве
    /// </summary>
    /// <returns></returns>
    public static bool isDisableRelay()
    {
      // True for models 6000RE and 10000RE, for RX types of at least 6000 VA, or when both input
      // and output are three-phase. For example, an RX at 3000 VA with single-phase input and
      // output gives false, and so do the defaults (1K, 1000 VA, phases 0).
      if ((_model == "6000RE") || (_model == "10000RE")) { return true; }
      if ((_modelType == "RX") && (_power >= 6000)) { return true; }
      else if ((input_phase == 3) && (output_phase == 3)) { return true; }
      return false;
    }
  }
}
