using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// MainThread, ServiceAdapter и Global агента статические и общие для всего процесса тестов
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// порядок xunit по умолчанию зависит от хеша пути сборки: клон в другом каталоге выполнял тесты в другом порядке
[assembly: TestCollectionOrderer("ByNameOrderer", "Tests")]
[assembly: TestCaseOrderer("ByNameOrderer", "Tests")]

// агент и общая память службы в процессе тестов, как после запуска обеих программ (память службы и база - один раз)
static class Agent
{
    static bool ready;

    public static void Open()
    {
        if (!ready)
        {
            Ups_Service.ServiceAdapter.Init();// общая память службы, агент ее открывает
            garmeLin.Global._appPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            garmeLin.sqliteHelper.Connect();
            ready = true;
        }
        garmeLin.ServiceAdapter.Init();// каждый раз: frmMain.onStop (тест -stop) ее закрывает
    }
}

public class ByNameOrderer : ITestCollectionOrderer, ITestCaseOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
    {
        // первой - коллекция с работающей службой: ее запускают в процессе один раз и до тестов, меняющих ее статическое состояние
        return collections.OrderBy(c => c.DisplayName != "UPS service running").ThenBy(c => c.DisplayName, StringComparer.Ordinal);
    }

    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase
    {
        return cases.OrderBy(c => c.TestMethod.TestClass.Class.Name + "." + c.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
