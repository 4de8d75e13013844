/*
 * Indexes experiments by Name; two with the same name make ToDictionary throw ArgumentException.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrovo.Infrastructure.Experiments
{
	public class ExperimentManager
	{
		private readonly Dictionary<string, Experiment> _experiments;

		public ExperimentManager(IEnumerable<Experiment> experiments)
		{
			_experiments = experiments.ToDictionary(experiment => experiment.Name, experiment => experiment);
		}
	}
}
