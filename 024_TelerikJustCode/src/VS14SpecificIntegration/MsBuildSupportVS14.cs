using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Telerik.JustCode.BuildTaskManager;
using Telerik.JustCode.BuildTaskManager.BuildTasks;
using Telerik.JustCode.Common;
using Telerik.JustCode.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.ComponentModel.Composition;
using System.Linq;
using MsBuildProject = Microsoft.Build.Evaluation.Project;
using MsBuildProjectInstance = Microsoft.Build.Execution.ProjectInstance;
using MsBuildProjectItemInstance = Microsoft.Build.Execution.ProjectItemInstance;
using Microsoft.Build.Exceptions;

namespace Telerik.JustCode.VS14SpecificIntegration
{
    /// <summary>
    /// Provides MSBuild-backed project data: property values, target framework info, and project
    /// and assembly references resolved by running the ResolveReferences target against projects
    /// already loaded in the global project collection.
    /// </summary>
    [Export(typeof(IMsBuildSupport))]
    [PartMetadata("JustCodeCreationTimeMetadata", (int)JustCodeCreationTime.OnInitialization)]
    public class MsBuildSupportVS14 : IMsBuildSupport
    {

        /// <summary>
        /// Returns null, not an empty string, when the project is not loaded in the global project
        /// collection.
        /// </summary>
        public string GetPropertyValue(string projectFullName, string property)
        {
            MsBuildProject prj = GetMSBuildProject(projectFullName);
            if (prj != null)
                return prj.GetPropertyValue(property);
            else
                return null;
        }

        /// <summary>
        /// Resolves references for every listed project off the UI thread, then swaps in the whole
        /// new cache on the UI thread, so readers on the UI thread never see a half-filled
        /// dictionary.
        /// </summary>
        public Task BuildProjectsAsync(List<string> projectsToBuild, CancellationToken token)
        {
            // When running the task on the UI thread, the result of the task is that of the task we return (projectToReferencesCache is set to the UI thread before)
            // When not running on the UI thread, the result of the task is the latest assigned task by the scheduler (the continuation)
            // We also do not need a TaskScheduler, as, if null, the default task scheduler is used.
            // But by investigating what is the approach of the roslyn folks, I decided to use TaskScheduler

            return Task<Dictionary<string, ProjectReferenceInfo>>.Factory.StartNew(() =>
            {
                // Filled privately and only published in the continuation; the existing cache
                // stays untouched until the whole batch succeeds.
                var newCache = new Dictionary<string, ProjectReferenceInfo>();

                foreach (var projectFullName in projectsToBuild)
                {
                    // On cancellation an empty dictionary is returned, so if the continuation
                    // still runs it replaces the cache with an empty one rather than a partial
                    // one.
                    if (token.IsCancellationRequested)
                    {
                        newCache.Clear();
                        return new Dictionary<string, ProjectReferenceInfo>();
                    }
                    // GetProjectReferenceInfo still reads the current cache, so projects already
                    // cached keep their old entry instead of being rebuilt.
                    newCache[projectFullName] = GetProjectReferenceInfo(projectFullName);
                }

                return newCache;
            }, token, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(task =>
            {
                // This will throw exception if something bad happened.
                // It will be intercepted by the framework for unhandled exceptions
                task.Wait();
                // Assigned only on the UI thread through UIThreadScheduler, which matches the
                // unsynchronized reads and Clear on that field.
                projectToReferencesCache = task.Result;
            }, token, TaskContinuationOptions.None, UIThreadScheduler.Instance);
        }

        /// <summary>
        /// Keyed by project full name and compared with the default (case-sensitive) string
        /// comparer, so the same path with different casing is a separate entry.
        /// </summary>
        Dictionary<string, ProjectReferenceInfo> projectToReferencesCache = new Dictionary<string, ProjectReferenceInfo>();

        // Note we only need one instance of those. It's better to retain single instance in order to avoid repeating initialization.
        // Additionally long ago I got MSBuild exception when some compiler check or other thread called compiler. Now it seems to be ok.
        readonly BuildManager buildManager = new BuildManager("JustCode BuildManager");

        /// <summary>
        /// Clears in place; entries come back only when GetProjectReferenceInfo or
        /// BuildProjectsAsync runs again.
        /// </summary>
        public void InvalidateBuildCache()
        {
            projectToReferencesCache.Clear();
        }

        /// <summary>
        /// All three outputs stay empty strings when the project is not loaded; only the identifier
        /// gets a default.
        /// </summary>
        public void GetTargetFrameworkInfo(string projectFullName, out string targetFrameworkIdentifier, out string targetFrameworkVersion, out string targetFrameworkProfile)
        {
            targetFrameworkIdentifier = string.Empty;
            targetFrameworkProfile = string.Empty;
            targetFrameworkVersion = string.Empty;

            var prj = GetMSBuildProject(projectFullName);
            if (prj != null)
            {
                // An empty TargetFrameworkIdentifier is treated as ".NETFramework", so callers
                // never receive an empty identifier for a loaded project.
                targetFrameworkIdentifier = prj.GetPropertyValue("TargetFrameworkIdentifier");
                if (String.IsNullOrEmpty(targetFrameworkIdentifier))
                    targetFrameworkIdentifier = ".NETFramework";
                targetFrameworkVersion = prj.GetPropertyValue("TargetFrameworkVersion");
                targetFrameworkProfile = prj.GetPropertyValue("TargetFrameworkProfile");
            }
        }

        /// <summary>
        /// Cache hits skip the build entirely; on a miss the result is computed but not stored
        /// here, only BuildProjectsAsync fills the cache.
        /// </summary>
        public ProjectReferenceInfo GetProjectReferenceInfo(string projectFullName)
        {
            if (projectToReferencesCache.ContainsKey(projectFullName))
            {
                return projectToReferencesCache[projectFullName];
            }
            var msBuildProject = GetMSBuildProject(projectFullName);
            var referenceInfo = new ProjectReferenceInfo();

            if (msBuildProject != null)
            {
                var projectInstance = CreateProjectInstanceSafely(msBuildProject);
                if (projectInstance != null)
                {
                    // References are read only after a successful build; a failed build yields an
                    // empty ProjectReferenceInfo rather than partial data.
                    if (BuildProjectInstance(msBuildProject, projectInstance))
                    {
                        AddProjectReferences(projectInstance, projectFullName, referenceInfo);
                        // Must run before AddDeletedBinDllReferences, which skips names already
                        // added here.
                        AddDllReferences(projectInstance, referenceInfo);
                        AddMsTestShadowReferences(projectInstance, referenceInfo);
                        AddDeletedBinDllReferences(projectInstance, referenceInfo);
                    }

                }
            }

            return referenceInfo;
        }

        /// <summary>
        /// Returns null when both attempts fail; the second attempt runs with SkipEvaluation set
        /// and always restores it to false, even if it was already false on entry.
        /// </summary>
        private ProjectInstance CreateProjectInstanceSafely(MsBuildProject msBuildProject)
        {
            try
            {
                return msBuildProject.CreateProjectInstance();
            }
            catch (InvalidProjectFileException ex)
            {
                Common.Logger.LogSilently(ex);
            }
            catch (Exception ex)
            {
                // Ignore also.
                Common.Logger.LogException(ex);
            }
            // If evaluation was already being skipped the first failure is final and there is no
            // second attempt.
            if (!msBuildProject.SkipEvaluation)
            {
                try
                {
                    msBuildProject.SkipEvaluation = true;
                    return msBuildProject.CreateProjectInstance();
                }
                catch (Exception ex)
                {
                    Common.Logger.LogException(ex);
                }
                finally
                {
                    msBuildProject.SkipEvaluation = false;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the ReferencePath items produced by the ResolveReferences build, so this only has
        /// data after BuildProjectInstance succeeded.
        /// </summary>
        private void AddDllReferences(ProjectInstance projectInstance, ProjectReferenceInfo referenceInfo)
        {
            foreach (var item in projectInstance.GetItems("ReferencePath"))
            {
                // https://msdn.microsoft.com/en-us/library/system.reflection.assemblyname.fusionname.aspx
                // A complete fusion name includes: the simple text name, version, culture, public key or public key token, the processor architecture. The file extension is not used here
                // Example: 'System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089, processorArchitecture=AMD64'
                var fusionName = item.GetMetadataValue("FusionName");
                // Any of these may come back empty when FusionName metadata is missing; the name
                // is then recovered from the file itself.
                string referenceName, version, publicKeyToken;
                StrongNameParser.ParseStrongName(fusionName, out referenceName, out version, out publicKeyToken);

                var hintPath = item.GetMetadataValue("HintPath");
                // Strips spaces, quotes and backslashes from both ends, so a hint path like
                // "\"lib\\A.dll\\\"" becomes lib\A.dll.
                hintPath = hintPath.Trim(new char[] { ' ', '"', '\\' });

                // IsPrivate is boolean that may have null values,
                // Important things about this boolean:
                // 1. MSBUILD Assemblies from .Net Framework does not have hint path and are not copied locally
                // 2. .Net Framework assemblies have private false (not copied locally)
                // 3. If some dll is not deleted on build and it exists into the bin folder it could be copied locally
                // Always rely upon HintPath except when it does not exist and there is no copy local prop in the item (this might be MSBUILD reference)
                // Facts to verify 1
                // MSBUILD as reference: FusionName if Microsoft.Build, Version=12.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL
                // HintPath = ""
                // NO COPY LOCAL PROP
                // Facts to verify 2
                // .Net Framework as reference: FusionName if PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35, processorArchitecture=MSIL
                // HintPath = ""
                // PriVATE FALSE
                // may also happen when we do not have the framework installed
                // Facts to verify 3
                // Project --> Reference --> Copy local setting
                // DLL in the BIN folder (System.Net.Http)
                // If we do not have the project built
                // HintPath = ""
                // Private=True
                // When we have the project built
                // HintPath = "..\packages\Microsoft.AspNet.WebApi.Client.5.2.3\lib\net45\System.Net.Http.dll"
                // Private = False
                var isDllCopyLocal = IsDllReferenceCopyLocal(item.GetMetadataValue("Private"), hintPath);
                // Stays false when the metadata is missing or not a valid boolean, because
                // TryParse writes false on failure.
                bool embedInteropTypes = false;
                var embedString = item.GetMetadataValue("EmbedInteropTypes");
                if (!String.IsNullOrEmpty(embedString))
                    bool.TryParse(embedString, out embedInteropTypes);

                // Fallback order: the assembly's own identity read from disk, then the file name
                // without extension.
                if (String.IsNullOrEmpty(referenceName))
                {
                    AssemblyName assemblyName;
                    if (TryGetAssemblyName(item.EvaluatedInclude, out assemblyName))
                    {
                        StrongNameParser.ParseStrongName(assemblyName.FullName, out referenceName, out version, out publicKeyToken);
                    }
                    else
                    {
                        referenceName = GetReferenceNameFromFullPath(item.EvaluatedInclude);
                    }
                }

                var itemFullPath = item.EvaluatedInclude;
                // Relative includes are anchored at the project directory so every DllReference
                // carries an absolute path.
                if (!Path.IsPathRooted(item.EvaluatedInclude))
                {
                    itemFullPath = Path.Combine(projectInstance.Directory, item.EvaluatedInclude);
                }

                var isMscorlib = string.Equals(referenceName, "mscorlib", StringComparison.OrdinalIgnoreCase);

                referenceInfo.DllReferences.Add(new SolutionDLLReference(referenceName, version, publicKeyToken, itemFullPath, GetAlias(item.GetMetadataValue("Aliases")), embedInteropTypes, isDllCopyLocal, false, isMscorlib, false));
            }
        }

        /// <summary>
        /// Only Shadow items whose file exists are added; missing ones are dropped without any log.
        /// </summary>
        private void AddMsTestShadowReferences(ProjectInstance projectInstance, ProjectReferenceInfo referenceInfo)
        {
            var projectDir = projectInstance.Directory;
            foreach (var item in projectInstance.GetItems("Shadow"))
            {
                var shadowPath = System.IO.Path.Combine(projectDir, item.EvaluatedInclude);

                if (System.IO.File.Exists(shadowPath))
                    referenceInfo.MsTestShadowReferences.Add(shadowPath);
            }
        }

        private string GetReferenceNameFromFullPath(string referenceFullPath)
        {
            return Path.GetFileNameWithoutExtension(referenceFullPath);
        }

        /// <summary>
        /// Any failure to read assembly metadata, such as a missing file or one that is not an
        /// assembly, returns false with assemblyName left null.
        /// </summary>
        private bool TryGetAssemblyName(string referenceFullPath, out AssemblyName assemblyName)
        {
            assemblyName = null;
            try
            {
                assemblyName = AssemblyName.GetAssemblyName(referenceFullPath);
                return true;
            }
            catch
            { }
            return false;
        }

        private void AddProjectReferences(ProjectInstance projectInstance, string projectFullName, ProjectReferenceInfo referenceInfo)
        {
            foreach (var item in projectInstance.GetItems("ProjectReference"))
            {
                referenceInfo.ProjectReferences.Add(GetProjectReference(item, projectFullName));
            }
        }

        /// <summary>
        /// Adds Reference items with a .dll hint path that ResolveReferences did not report, for
        /// example when the file was deleted from the output folder; those are always marked
        /// copy-local.
        /// </summary>
        private void AddDeletedBinDllReferences(ProjectInstance projectInstance, ProjectReferenceInfo referenceInfo)
        {
            // Compile into HashSet because lookup will be faster
            var dllRefNames = new HashSet<string>(referenceInfo.DllReferences.Select(x => x.Name));

            foreach (var item in projectInstance.GetItems("Reference"))
            {
                var referenceName = ExtractName(item.EvaluatedInclude);
                if (!dllRefNames.Contains(referenceName))  // if the .dll reference contains this name don't look at hint path
                {
                    var hintPath = item.GetMetadataValue("HintPath");
                    // EndsWith here is case-sensitive, so a hint path ending in ".DLL" is not
                    // picked up.
                    if (!string.IsNullOrEmpty(hintPath) && hintPath.EndsWith(".dll"))
                        referenceInfo.DllReferences.Add(new SolutionDLLReference(referenceName, null, null, Path.Combine(projectInstance.Directory, hintPath), null, false, true, false, false, false));
                }
            }
        }

        string ExtractName(string referenceEvaluatedInclude)
        {
            var indexComa = referenceEvaluatedInclude.IndexOf(',');
            if (indexComa < 0)
                return referenceEvaluatedInclude;
            return referenceEvaluatedInclude.Substring(0, indexComa);
        }

        private bool BuildProjectInstance(MsBuildProject project, ProjectInstance projectInstace)
        {
            try
            {
                var targets = new MsBuildProjectTargets(project);
                // Project and test references are not resolved here, so referenced projects are
                // not built as part of this call.
                targets.AddTarget("ResolveReferences").Remove("ResolveProjectReferences").Remove("ResolveTestReferences");

                var buildParamters = new BuildParameters(project.ProjectCollection);
                var buildData = new BuildRequestData(projectInstace, targets.BuildTargets.ToArray());

                // Builds are serialized on the shared BuildManager instance, since it serves one
                // build at a time.
                lock (buildManager)
                {
                    // build could fail when bulding several times. Now semaphore is added in order to avoid multiple builds and things supposed to work better.
                    var result = buildManager.Build(buildParamters, buildData);
                    // try if any error is returned (return because commonly returned exception)
                    if (result.Exception != null)
                    {
                        Logger.LogSilently(result.Exception, "Exception while build project instance of project " + projectInstace.FullPath);
                        // A result carrying an exception gets exactly one retry; the second result
                        // is used whatever it is.
                        result = buildManager.Build(buildParamters, buildData);
                    }

                    return result.OverallResult == BuildResultCode.Success;
                }
            }
            catch (Exception ex)
            {
                // build could fail when building with msbuild (maybe this is a bug while building with same instance?)
                Logger.LogException(ex);
            }

            return false;
        }

        private SolutionProjectReference GetProjectReference(ProjectItemInstance item, string projectFullName)
        {
            // Throws if projectFullName has no parent directory; callers pass a full path.
            var prjDir = Directory.GetParent(projectFullName).FullName;

            var includePath = item.EvaluatedInclude;
            // VS-properties returns full path which is already built for referenced project, i.e. all properties are resolved
            if (Path.IsPathRooted(includePath) && File.Exists(includePath))
                includePath = Path.GetFullPath(includePath);

            // sometimes the evaluated include contains the full path and project instance directory  
            var referenceAbsolutePath = Path.Combine(prjDir, includePath);
            // A relative include that exists when combined with the project directory is
            // normalized to an absolute path; otherwise the include is kept as written.
            if (File.Exists(referenceAbsolutePath))
                includePath = Path.GetFullPath(referenceAbsolutePath);

            var copyLocal = IsProjectReferenCopyLocal(item.GetMetadataValue("Private"));

            return new SolutionProjectReference(includePath, GetAlias(item.GetMetadataValue("Aliases")), false, copyLocal);
        }

        /// <summary>
        /// When Project is not loaded in Visual Studio Instance, calling this method could lead to errors because global collection do not contain properly loaded projects.
        /// </summary>
        /// <param name="projectFullName">Full name of the project on disk</param>
        /// <returns></returns>
        private MsBuildProject GetMSBuildProject(string projectFullName)
        {
            try
            {
                // Only projects already loaded into the global collection are found; the first
                // match is used if several are loaded under the same path.
                var prjCollection = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.GetLoadedProjects(projectFullName);
                if (prjCollection != null)
                    return prjCollection.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Common.Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Resolve reference path from the MSBuild project with must be configured to build to temp folder (SkipCopyBuildProduct is true)
        /// Only the out of the box build tasks and targets may be used (no task is defined to cleanup the temp folder)
        /// BuildManager is released on every build call, so it must be instantiated only when the build happens
        /// </summary>
        /// <param name="referenceName">Simple name of the refernece</param>
        /// <param name="projectFullName">Project full name</param>
        /// <param name="contentFiles">Reference temp path with no extension</param>
        /// <param name="hintPath">Hint path as defined in MSBuild items</param>
        /// <returns></returns>
        private string ResolveReferencePath(string referenceName, string projectFullName, Dictionary<string, string> contentFiles, string hintPath)
        {
            // A hint path is accepted only when it exists and its file name matches referenceName,
            // compared case-insensitively.
            var projectDir = Directory.GetParent(projectFullName).FullName;

            if (!string.IsNullOrEmpty(hintPath))
            {
                if (Path.IsPathRooted(hintPath) && File.Exists(hintPath) && Path.GetFileNameWithoutExtension(hintPath).ToUpper() == referenceName.ToUpper())
                    return Path.GetFullPath(hintPath);

                var referenceAbsolutePath = Path.Combine(projectDir, hintPath);
                if (File.Exists(referenceAbsolutePath) && Path.GetFileNameWithoutExtension(referenceAbsolutePath).ToUpper() == referenceName.ToUpper())
                    return Path.GetFullPath(referenceAbsolutePath);
            }

            string dllPath;
            // Falls back to the name-keyed contentFiles map; null means the reference was not
            // resolved.
            if (contentFiles.TryGetValue(referenceName, out dllPath))
                return dllPath;

            return null; // to avoid multiple dots runs each different dll
        }


        /// <summary>
        /// An empty Private value means copy-local only when there is a hint path; otherwise only
        /// "true", compared case-insensitively, counts.
        /// </summary>
        private static bool IsDllReferenceCopyLocal(string isprivate, string hintPath)
        {

            if (String.IsNullOrEmpty(isprivate))
            {
                return !String.IsNullOrEmpty(hintPath);
            }
            return isprivate.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        // META-DATA:	Private = string (id="Private") --> Specifies whether to copy the assembly to the local output directory
        // 1. "True" - always (does not exist a HintPath)
        // 2. "False" or empty - not copied (maybe exists a HintPath)
        // 3. MSBUILD projects will always have Private set to False
        private static bool IsProjectReferenCopyLocal(string isprivate)
        {
            // Empty Private defaults to copy-local for project references, unlike DLL references.
            if (String.IsNullOrEmpty(isprivate))
            {
                return true; // looks like the project references are copied localy by default
            }
            // for some cases project references may be hardcoded as not locally copied
            return isprivate.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both an empty value and "global" are returned as null, meaning no extern alias; any
        /// other string, including a comma-separated list, is passed through unchanged.
        /// </summary>
        private static string GetAlias(string aliases)
        {
            if (aliases == "") aliases = null;// when alias is not provided to the reference
            if (aliases == "global") aliases = null;// when alias is 'global'
            return aliases;
        }
    }
}
