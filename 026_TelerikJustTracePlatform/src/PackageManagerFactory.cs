/*
 * Finds the Windows8 platform assembly in the current app domain or loads it, then creates its
 * package manager by reflection.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Telerik.JustTrace.Platform
{
	public class PackageManagerFactory
	{
		public PackageManagerFactory()
		{

		}

		#region Public Methods

		public IPackageManager Get()
		{
			Assembly assembly;

			// Locking makes the find-or-load step atomic across threads.
			lock (typeof(PackageManagerFactory))
			{
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				string assemblyName = "Telerik.JustTrace.Platform.Windows8";

				assembly = assemblies.FirstOrDefault(a => a.FullName.StartsWith(assemblyName));
				if (assembly == null)
				{
					assembly = Assembly.Load(assemblyName);
				}
			}

			object packageManager = assembly.CreateInstance("Telerik.JustTrace.Platform.Windows8.PackageManager");
			// Yields null when the type is missing or does not implement IPackageManager.
			IPackageManager packageManagerInterface = packageManager as IPackageManager;

			return packageManagerInterface;
		} 

		#endregion
	}
}
