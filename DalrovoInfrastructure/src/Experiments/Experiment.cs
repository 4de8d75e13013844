/*
 * Assigns one arm at construction. The inactive, control and group weights form back-to-back
 * ranges over their sum, and a Random seeded from the id and name hashes picks the range its draw
 * falls in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dalrovo.Infrastructure.Experiments
{
	// This class embodies a specific experiment. It is constructed with a unique id, experiment name, and a list of groups and percentages emanating
	// from this experiment.
	public class Experiment
	{
		private readonly Dictionary<String, Double> _groups;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _isInactive;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _isControl;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private String _assignedGroup;

		private Boolean IsInactive
		{
			set
			{
				_isInactive = value;
			}
		}

		private Boolean IsControl
		{
			set
			{
				_isControl = value;
			}
		}

		private String AssignedGroup
		{
			set
			{
				_assignedGroup = value;
			}
		}

		public String Name { get; private set; }

		public Experiment(String uniqueId, String name, Int32 inactive, Int32 control, IEnumerable<Tuple<String, Int32>> groups)
		{
			this.Name = name;
			var total = inactive + control + groups.Sum(group => group.Item2);
			// Halving each hash before adding keeps the sum inside Int32 range.
			var randomizer = new Random(((uniqueId.GetHashCode() / 2) + (name.GetHashCode() / 2)));
			var sample = randomizer.Next(total);
			var bucket = inactive;

			// With inactive 10, control 20 and groups A 30 and B 40, the total is 100; a sample of
			// 25 is control, and 55 is A because 10+20+30 = 60.
			if (sample < inactive)
			{
				this.IsInactive = true;
			}
			else if (sample < bucket + control)
			{
				this.IsControl = true;
			}
			else
			{
				bucket += control;

				foreach (var group in groups)
				{
					bucket += group.Item2;

					if (sample < bucket)
					{
						this.AssignedGroup = group.Item1;
						break;
					}
				}
			}

			// Each group's share of the total (0.3 for A above), or 0 when the total is 0;
			// duplicate group names throw ArgumentException.
			_groups = groups.ToDictionary(group => group.Item1, group => total != 0 ? ((Double)group.Item2 / total) : 0);
		}
	}
}
