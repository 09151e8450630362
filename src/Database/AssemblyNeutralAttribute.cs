/*
 * Declares a marker attribute for one use per class, struct or interface; it is not inherited and
 * is applied to itself.
 */
using System;

namespace Infrastructure.Core.Database
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
	[AssemblyNeutral]
	sealed class AssemblyNeutralAttribute : Attribute
	{
	}
}
