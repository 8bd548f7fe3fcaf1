/*
 * Holds one parameter's name, description, multi-value flag, data type and optional allowed
 * values, with short and full text forms.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;
    using System.Linq;

    public class FunctionParameter
    {
        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public bool IsMultipleValue { get; set; }

        public ParameterDataTypeEnum ParameterDataType { get; set; }

        public FunctionParameterValue[] Values { get; set; }

        public override string ToString()
        {
            // Descriptions longer than 10 characters are cut to the first 10, trimmed, plus "...",
            // so "Trade date of deal" shows as "Trade date...". ShortDescription must not be null
            // here.
            return $"Name={Name} ShortDesc=\"{(ShortDescription.Length > 10 ? (ShortDescription.Substring(0, 10).Trim() + "...") : ShortDescription)}\" IsMulti={IsMultipleValue} DataType={ParameterDataType}, Values={(Values != null ? $"[{String.Join(", ", Values.Select(v => v.Name))}]" : String.Empty) }";
        }

        public string ToFullString()
        {
            return $"Name={Name} ShortDesc=\"{ShortDescription}\" IsMulti={IsMultipleValue} DataType={ParameterDataType}, Values={(Values != null ? $"[{String.Join(", ", Values.Select(v => $"{v.Name}={v.Description }"))}]" : String.Empty)}";
        }
    }

    public class FunctionParameterValue
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
