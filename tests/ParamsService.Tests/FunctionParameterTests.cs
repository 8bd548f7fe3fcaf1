/*
 * Checks FunctionParameter formatting. ToString shortens a long short description with an ellipsis
 * and lists only value names. ToFullString keeps the whole description and lists name=description
 * pairs. A short description is left unchanged.
 */
namespace Bloomberg.FunctionBuilder.ParamsService.Tests
{
    using Xunit;

    public class FunctionParameterTests
    {
        [Fact]
        public void ToStringCutsLongDescriptionsAndToFullStringListsValues()
        {
            var values = new[] { new FunctionParameterValue { Name = "P", Description = "Pay" } };
            var parameter = new FunctionParameter { Name = "Leg", ShortDescription = "Settlement date", Values = values };

            Assert.Equal("Name=Leg ShortDesc=\"Settlement...\" IsMulti=False DataType=String, Values=[P]", parameter.ToString());
            Assert.Equal("Name=Leg ShortDesc=\"Settlement date\" IsMulti=False DataType=String, Values=[P=Pay]", parameter.ToFullString());
            parameter.ShortDescription = "Short";
            Assert.Contains("ShortDesc=\"Short\"", parameter.ToString());
        }
    }
}
