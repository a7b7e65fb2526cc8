/*
 * Runs every public [Fact] method in this assembly, ordered by type name, on a fresh instance that
 * is disposed afterwards. A first argument keeps only tests whose Type.Method name contains it.
 * Returns 1 if any test failed.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WPS.Tests
{
	// [Fact] のテストを順に実行して「N passed, N failed」を出力する
	// （自前の実行ファイルなので Application.StartupPath が WPS.exe と同じフォルダになる）
	static class Runner
	{
		static int Main(string[] args)
		{
			int passed = 0, failed = 0;
			foreach (Type type in typeof(Runner).Assembly.GetTypes().OrderBy(t => t.Name)) {
				foreach (MethodInfo m in type.GetMethods().Where(m => m.GetCustomAttribute<FactAttribute>() != null)) {
					string name = type.Name + "." + m.Name;
					if (args.Length > 0 && !name.Contains(args[0])) continue;
					try {
						object o = Activator.CreateInstance(type);
						try { m.Invoke(o, null); } finally { (o as IDisposable)?.Dispose(); }
						passed++;
						Console.WriteLine("[PASS] " + name);
					} catch (Exception e) {
						failed++;
						// Invoke wraps a test's exception in TargetInvocationException, so the
						// inner exception is printed when there is one.
						Console.WriteLine("[FAIL] " + name + "\n" + (e.InnerException ?? e));
					}
				}
			}
			Console.WriteLine($"{passed} passed, {failed} failed");
			return failed > 0 ? 1 : 0;
		}
	}
}
