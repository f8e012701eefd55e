/*
 * Turns built SSIS containers into plain lists that the package tests can compare. Sample reads
 * sales.xml from the test output folder. Find casts the one executable with a given name to the
 * requested type. Names keeps the executables in collection order, and Edges writes each
 * precedence constraint as "from -> to result".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Dts.Runtime;
using Welralix.Olap.Schema;

namespace Welralix.Tests
{
    /// <summary>The sample schema, and the names and constraints of a built SSIS container.</summary>
    internal static class Packages
    {
        public static PackageInfo Sample()
        {
            return PackageInfo.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sales.xml"));
        }

        public static T Find<T>(Sequence sequence, string name) where T : DtsContainer
        {
            // Single throws when the name is missing or repeated, so duplicated names such as the
            // ShrinkLog tasks cannot be looked up this way.
            return (T)sequence.Executables.Cast<DtsContainer>().Single(e => e.Name == name);
        }

        public static List<string> Names(Sequence sequence)
        {
            return sequence.Executables.Cast<DtsContainer>().Select(e => e.Name).ToList();
        }

        public static List<string> Edges(Sequence sequence)
        {
            // Each entry reads like "a -> b Success", where Value is the DTSExecResult the
            // constraint waits for.
            return sequence.PrecedenceConstraints.Cast<PrecedenceConstraint>()
                .Select(c => ((DtsContainer)c.PrecedenceExecutable).Name + " -> " + ((DtsContainer)c.ConstrainedExecutable).Name + " " + c.Value)
                .ToList();
        }
    }
}
