/*
 * Builds, at runtime, a subclass of the given type in which each method marked with
 * MultiMethodAttribute picks a same-named overload by the runtime types of its arguments.
 * Overloads are ordered most-derived-first, then tested in that order.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MultiMethods
{
	public enum ArgumentPriority
	{
		First
	}

	public class MultiMethodAttribute : Attribute
	{
		public MultiMethodAttribute(ArgumentPriority priority)
		{
		}
	}

	public static class Activator
	{
		static AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("MultiMethods"), AssemblyBuilderAccess.RunAndSave);
		static ModuleBuilder module = assembly.DefineDynamicModule("MultiMethods", "MultiMethods.dll");

		static int Depth(Type type)
		{
			// Counts the base-type chain, e.g. object gives 1 and string gives 2.
			return type == null ? 0 : 1 + Depth(type.BaseType);
		}

		public static object CreateInstance(Type type)
		{
			TypeBuilder builder = module.DefineType(type.FullName + "Impl", TypeAttributes.Public, type);
			// Packs each parameter's depth as a base-64 digit, leftmost parameter highest, so
			// overloads with more derived parameters sort first.
			MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderByDescending(m => m.GetParameters().Aggregate(0L, (key, p) => key * 64 + Depth(p.ParameterType))).ToArray();
			foreach (MethodInfo method in methods.Where(m => m.IsDefined(typeof(MultiMethodAttribute), false)))
			{
				Type[] types = method.GetParameters().Select(p => p.ParameterType).ToArray();
				ILGenerator il = builder.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual, method.ReturnType, types).GetILGenerator();
				foreach (MethodInfo candidate in methods.Where(m => m.Name == method.Name && !m.IsAbstract && (m.IsPublic || m.IsFamily) && m.GetParameters().Length == types.Length))
				{
					Label next = il.DefineLabel();
					foreach (ParameterInfo parameter in candidate.GetParameters())
					{
						// Argument 0 is this, hence the +1.
						il.Emit(OpCodes.Ldarg, (short)(parameter.Position + 1));
						il.Emit(OpCodes.Isinst, parameter.ParameterType);
						il.Emit(OpCodes.Brfalse, next);
					}
					// Jmp hands the current arguments unchanged to the first overload whose type
					// tests all pass.
					il.Emit(OpCodes.Jmp, candidate);
					il.MarkLabel(next);
				}
				// Reached only when no overload matched.
				il.ThrowException(typeof(MissingMethodException));
			}
			return System.Activator.CreateInstance(builder.CreateType());
		}

		public static void SaveModule()
		{
			assembly.Save("MultiMethods.dll");
		}
	}
}
