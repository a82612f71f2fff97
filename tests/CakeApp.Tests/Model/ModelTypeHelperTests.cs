/*
 * Checks which model types each guideline offers by filtering every ModelType value through the
 * two helper predicates.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model
{
    using System;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class ModelTypeHelperTests
    {
        [Fact]
        public void GuidelineAttributesDecideWhichModelsEachProcessOffers()
        {
            var types = Enum.GetValues(typeof(ModelType)).Cast<ModelType>().ToList();

            // The order of the expected arrays follows the enum's declaration order.
            Assert.Equal(new[] { ModelType.SFO, ModelType.FOMC, ModelType.DFOP, ModelType.HS }, types.Where(x => x.IsFocusModel()).ToArray());
            Assert.Equal(new[] { ModelType.SFO, ModelType.DFOP, ModelType.IORE }, types.Where(ModelTypeHelper.IsEpaModel).ToArray());
        }
    }
}
