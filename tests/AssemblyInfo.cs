using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// MainThread, ServiceAdapter and the agent's Global are static and shared inside the test process
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// xunit's default order follows hashes of the assembly's path: a clone elsewhere ran the tests in another order
[assembly: TestCollectionOrderer("ByNameOrderer", "Tests")]
[assembly: TestCaseOrderer("ByNameOrderer", "Tests")]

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
