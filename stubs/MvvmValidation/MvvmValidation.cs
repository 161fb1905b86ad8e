// Stand-in for MvvmValidation (RuleResult), which no registry here serves.
// Only what the configuration editor (001) calls: a rule gives a RuleResult that is valid or
// carries its error messages.
using System.Collections.Generic;

namespace MvvmValidation
{
	public class RuleResult
	{
		private readonly List<string> errors = new List<string>();

		public IEnumerable<string> Errors => errors;

		public bool IsValid => errors.Count == 0;

		public static RuleResult Valid() => new RuleResult();

		public static RuleResult Invalid(string error)
		{
			var result = new RuleResult();
			result.errors.Add(error);
			return result;
		}

		public static RuleResult Assert(bool condition, string errorMessage) => condition ? Valid() : Invalid(errorMessage);
	}
}
