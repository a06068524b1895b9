using System.IO;
using Xunit;

namespace ShopAnalyzer.Tests
{
    /// <summary>
    /// One test a job of ../shared/jobs.md, run through Program.Main on the shipped examples. The
    /// figures are worked out by hand from the example files.
    /// </summary>
    public class JobTests
    {
        // Columns of the per-workstation report.
        const int C = 1, T_S = 2, THETA_S = 3, LAMBDA = 4, RHO = 8, QT = 9, CT = 10;

        [Fact]
        public void WrongNumberOfArgumentsPrintsTheUsage()
        {
            string output = Shell.Run();

            Assert.Contains("The number of arguments in the program is not correct.", output);
            Assert.Contains("Usage: ShopAnalyzer file_shop type_shop [output_file]", output);
        }

        [Fact]
        public void JobShopConsoleReport()
        {
            string output = Shell.Run(Shell.Example("jobshop.txt"), "0");

            // Mill: lambda = 1 + 0.5, t_s = (1*0.8 + 0.5*1.2)/1.5, c = 2, so rho = 1.5*0.9333/2 = 0.7,
            // above Lathe (0.5) and Drill (0.6); capacity = 2*1.5/(1.5*0.9333).
            Assert.Contains("Bottleneck is workstation 1. Capacity of the system: th*= 2.1428571 units/time unit.", output);
            string[] mill = Shell.Row(output, "Mill");
            Assert.Equal(new[] { "2", "0.9333", "1.5000", "0.7000" }, new[] { mill[C], mill[T_S], mill[LAMBDA], mill[RHO] });
            Assert.Equal("0.5000", Shell.Row(output, "B")[1]); // job B's input rate
            Assert.Contains(" B          Mill          1.2000    0.5000    0.5000", output);
            Assert.Contains("AGGREGATED PROBABILITY MATRIX", output);
            // Flow intensity Mill -> Drill is lambda_Mill * p = 1.5.
            Assert.Equal("1.500", Shell.Row(output.Substring(output.IndexOf("FLOW INTENSITY")), "Mill")[3]);
        }

        [Fact]
        public void JobShopOutputFile()
        {
            string file = Path.GetTempFileName();

            string output = Shell.Run(Shell.Example("jobshop.txt"), "0", file);

            Assert.Contains("Bottleneck is workstation 1.", output);
            Assert.DoesNotContain("RESULTS AGGREGATED", output);
            string[] lines = File.ReadAllLines(file);
            Assert.Contains("[WORKSTATION_LAMBDA=1,1.5,1.5]", lines);
            Assert.Contains("[JOB_LAMBDA=1,0.5]", lines);
            Cargador cargador = new Cargador(file);
            Assert.Equal(2.142857, cargador.CargaEscalarDouble("SYSTEM_CAPACITY"), 6);
            Assert.Equal(0.7, cargador.CargaListaDouble("WORKSTATION_RHO", true)[1], 9);
        }

        [Fact]
        public void TransportNetworkConsoleReportWithUnlimitedCapacity()
        {
            string output = Shell.Run(Shell.Example("jobshop_transport.txt"), "0");

            // All of Lathe's output goes to Mill and all of Mill's to Drill; with unlimited capacity
            // the transport stages have no utilisation and no queue, so ct is the transport time.
            string[] lathe_mill = Shell.Row(output, "Lathe->Mill");
            Assert.Equal(new[] { "0.3000", "1.0000", "0.0000", "0.0000", "0.3000" },
                new[] { lathe_mill[T_S], lathe_mill[LAMBDA], lathe_mill[RHO], lathe_mill[QT], lathe_mill[CT] });
            Assert.Equal("0.0000", Shell.Row(output, "Mill->Drill")[RHO]);
            Assert.Equal("1.5000", Shell.Row(output, "0")[1]); // the one job carries all the input
            Assert.Contains(" 0          Mill->Drill    0.2500    0.5000    1.5000", output);
        }

        [Fact]
        public void TransportNetworkConsoleReportWithLimitedCapacity()
        {
            string file = Shell.TempFile(File.ReadAllText(Shell.Example("jobshop_transport.txt")).Replace("=YES", "=NO"));

            string output = Shell.Run(file, "0");

            // Each transport stage is one server: rho = lambda * t = 1*0.3 and 1.5*0.25.
            Assert.Equal("0.3000", Shell.Row(output, "Lathe->Mill")[RHO]);
            string[] mill_drill = Shell.Row(output, "Mill->Drill");
            Assert.Equal("0.3750", mill_drill[RHO]);
            Assert.NotEqual("0.0000", mill_drill[QT]);
            Assert.Contains("ALL JOBS", output);
        }

        [Fact]
        public void TransportNetworkOutputFile()
        {
            string file = Path.GetTempFileName();

            string output = Shell.Run(Shell.Example("jobshop_transport.txt"), "0", file);

            Assert.DoesNotContain("RESULTS AGGREGATED", output);
            string[] lines = File.ReadAllLines(file);
            // Stages in order: Lathe, Mill, Drill, then 0->1, 0->2, 1->0, 1->2, 2->0, 2->1.
            Assert.Contains("[WORKSTATION_LAMBDA=1,1.5,1.5,1,0,0,1.5,0,0]", lines);
            Assert.Contains("[JOB_LAMBDA=1.5]", lines);
            Assert.Equal(2.142857, new Cargador(file).CargaEscalarDouble("SYSTEM_CAPACITY"), 6);
        }

        [Fact]
        public void FmsConsoleReport()
        {
            string output = Shell.Run(Shell.Example("fms.txt"), "1");

            // Cell: lambda = 0.5 + 0.25, t_s = (0.5*1.2 + 0.25*2)/0.75, c = 2, rho = 0.55; the MHS
            // carries each job once per operation plus once in: 0.5*4 + 0.25*2 = 2.5, rho = 2.5*0.2/2.
            Assert.Contains("Bottleneck is workstation Cell. Capacity of the system: th*= 1.3636364 units/time unit.", output);
            string[] mhs = Shell.Row(output, "MHS");
            Assert.Equal(new[] { "2", "0.2000", "2.5000", "0.2500" }, new[] { mhs[C], mhs[T_S], mhs[LAMBDA], mhs[RHO] });
            // P1 visits Load twice, for 0.4 and 0.2 with SCV 0: t_s = 0.3, theta = 0.1/0.09 - 1.
            string[] load = Shell.Row(output, "Load");
            Assert.Equal(new[] { "0.3000", "0.1111" }, new[] { load[T_S], load[THETA_S] });
            Assert.Equal("0.7500", Shell.Row(output.Substring(output.IndexOf("PER JOB TYPE")), "ALL")[2]);
            // P1's routing 0,1,0 sends 2 of its 4 MHS trips to Load and 1 to Cell.
            Assert.Equal(new[] { "MHS", "0.5000", "0.2500", "0.0000" }, Shell.Row(output.Substring(output.IndexOf("JOB P1")), "MHS"));
            Assert.Equal(new[] { "MHS", "0.400", "0.300", "0.000" }, Shell.Row(output.Substring(output.IndexOf("AGGREGATED PROBABILITY")), "MHS"));
        }

        [Fact]
        public void FmsOutputFile()
        {
            string file = Path.GetTempFileName();

            string output = Shell.Run(Shell.Example("fms.txt"), "1", file);

            Assert.Contains("Bottleneck is workstation Cell.", output);
            string[] lines = File.ReadAllLines(file);
            Assert.Contains("[WORKSTATION_LAMBDA=1,0.75,2.5]", lines);
            Assert.Contains("[JOB_LAMBDA=0.5,0.25]", lines);
            Assert.Contains("[JW_LAMBDA=1,0.5,2;0,0.25,0.5]", lines);
            Assert.Equal(1.363636, new Cargador(file).CargaEscalarDouble("SYSTEM_CAPACITY"), 6);
        }
    }
}
