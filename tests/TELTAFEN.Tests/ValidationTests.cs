using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Validation;
using Xunit;

namespace TELTAFEN.Tests
{
    public class ValidationTests
    {
        private static List<Element> Radiators()
        {
            Host.Collect("hvac.json");
            return StartCollector.CollectRadiators(StartCollector.Documents).Select(r => (Element)r).ToList();
        }

        [Fact]
        public void Radiators_ReportsASizeThatIsNotThreeNumbers()
        {
            var component = new ValidationComponentRadiators(Radiators());
            component.Check();

            Assert.False(component.Result);
            Assert.Equal("Неправильно заполнен параметр размера радиатора", component.Log);
            Assert.Equal(new[] { 301 }, component.FuckUps["Значение параметра"]);
        }
    }
}
