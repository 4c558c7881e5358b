/*
 * Checks that the ExportErrorHandling extension appends a thrown exception's text to a fixed log
 * on drive D.
 */
using System;
using System.IO;
using UniversalTools.LevelExport.util;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// The LevelExport commands log their failures through TallaNex.
    /// </summary>
    public class TallaNexTests
    {
        [Fact]
        public void ExportErrorHandling_AppendsTheFormattedExceptionToItsLog()
        {
            string log = "D:" + Path.DirectorySeparatorChar + "ZalbeRel.log";
            // A fresh GUID marker lets the assertion find this run's entry even when the log
            // already holds earlier ones.
            string marker = Guid.NewGuid().ToString();

            new InvalidOperationException(marker).ExportErrorHandling();

            Assert.Contains(marker, File.ReadAllText(log));
        }
    }
}
