using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Evaluation;

namespace Telerik.JustCode.BuildTaskManager.BuildTasks
{
    /// <summary>
    /// The targets to build of a project. A target that depends on others is added as those
    /// others, in their order, so that one of them can be removed before the build.
    /// </summary>
    public class MsBuildProjectTargets
    {
        private readonly Project project;
        private readonly List<string> buildTargets = new List<string>();

        public MsBuildProjectTargets(Project project)
        {
            this.project = project;
        }

        public IList<string> BuildTargets
        {
            get { return this.buildTargets; }
        }

        public MsBuildProjectTargets AddTarget(string name)
        {
            var target = this.project.Targets.FirstOrDefault(t => string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            var dependencies = target == null ? new string[0] : this.project.ExpandString(target.DependsOnTargets)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).Where(d => d.Length > 0).ToArray();
            this.buildTargets.AddRange(dependencies.Length == 0 ? new[] { name } : dependencies);
            return this;
        }

        public MsBuildProjectTargets Remove(string name)
        {
            this.buildTargets.RemoveAll(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));
            return this;
        }
    }
}
