/*
 * Tests each rule of the shop model on its own. Cargador reads tags from small temporary files,
 * with the console captured so that silent successes can be told apart from the messages printed
 * on failure. InstanciaJobshop's flow, service-time and queue-time steps each get hand-set arrays,
 * sized to match n_jobs and n_stages. The FMS tests build a job shop whose last stage is the MHS.
 * One end-to-end run has rho above one, and Salida's file format is checked under a decimal-comma
 * culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;

namespace ShopAnalyzer.Tests
{
    /// <summary>
    /// The rules the jobs rest on: reading the shop, the traffic and variability equations, the
    /// FMS transformation, the unstable branch of the report and the output format.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CargadorReadsTagsAndRejectsMissingOrMisSizedOnes()
        {
            // The file holds well-formed tags, a matrix whose second row is short (RAGGED) and a
            // list of lists whose rows differ in length (ROUTES).
            string file = Shell.TempFile(string.Join("\n",
                "[VAR_FLOW=9,9]", "[FLOW=1.5,2]", "[M=1,2;3,4]", "[RAGGED=1,2;3]", "[FLAG=YES]", "[LOWER=yes]", "[ROUTES=0,1;2]"));
            Cargador cargador = new Cargador(file);

            string quiet = Shell.Capture(() =>
            {
                // The bracket keeps "[VAR_FLOW=" from answering a search for FLOW.
                Assert.Equal(new List<double> { 1.5, 2 }, cargador.CargaListaDouble("FLOW", true));
                // M is asked for as 2 rows, named JOBS, by 2 columns, named STAGES.
                Assert.Equal(new double[,] { { 1, 2 }, { 3, 4 } }, cargador.CargaMatrizDouble("M", 2, 2, "JOBS", "STAGES"));
                Assert.True(cargador.CargaBinario("FLAG"));
                // The lowercase "yes" reads as false, so the YES match is case-sensitive.
                Assert.False(cargador.CargaBinario("LOWER"));
                // ROUTES rows "0,1" and "2" may differ in length, and row 1 starts with 2.
                Assert.Equal(2, cargador.CargaListaListaInt("ROUTES", 2, "JOBS")[1][0]);
            });
            Assert.Equal("", quiet);

            // Failed reads return null or an empty list and print a message naming the tag or the
            // dimension that fell short.
            string messages = Shell.Capture(() =>
            {
                Assert.Null(cargador.CargaMatrizDouble("ABSENT", 2, 2, "JOBS", "STAGES"));
                // Asking for 3 rows when M has 2 fails on the row dimension, JOBS, while RAGGED's
                // short row fails on the column dimension, STAGES.
                Assert.Null(cargador.CargaMatrizDouble("M", 3, 2, "JOBS", "STAGES"));
                Assert.Null(cargador.CargaMatrizDouble("RAGGED", 2, 2, "JOBS", "STAGES"));
                // ROUTES has 2 rows, so asking for 3 gives an empty list.
                Assert.Empty(cargador.CargaListaListaInt("ROUTES", 3, "JOBS"));
            });
            Assert.Contains("The tag ABSENT has not been found in file " + file + ".", messages);
            Assert.Contains("The M has not been specified for all JOBS.", messages);
            Assert.Contains("The RAGGED has not been specified for all STAGES.", messages);
        }

        [Fact]
        public void TrafficEquationsSolveFlowsWithReworkLoop()
        {
            // 0 -> 1 (0.6), 0 -> 2 (0.4), 1 -> 2, 2 -> 0 (0.2): lambda_0 = 10 + 0.2 lambda_2,
            // lambda_1 = 0.6 lambda_0, lambda_2 = 0.4 lambda_0 + lambda_1, so (12.5, 7.5, 12.5).
            InstanciaJobshop shop = new InstanciaJobshop { n_jobs = 1, n_stages = 3 };
            shop.gamma = new double[,] { { 10, 0, 0 } };
            // Each job's slice is indexed [from, to] with a routing probability; stage 2 sends 0.2
            // back and the rest leaves the shop.
            shop.routing_info = new double[1, 3, 3];
            shop.routing_info[0, 0, 1] = 0.6;
            shop.routing_info[0, 0, 2] = 0.4;
            shop.routing_info[0, 1, 2] = 1;
            shop.routing_info[0, 2, 0] = 0.2;

            shop.ComputeLambda();

            // Substituting gives lambda_0 = 10 + 0.2 * (0.4 + 0.6) * lambda_0, so 0.8 * lambda_0 =
            // 10.
            Assert.Equal(12.5, shop.lambda[0, 0], 9);
            Assert.Equal(7.5, shop.lambda[0, 1], 9);
            Assert.Equal(12.5, shop.lambda[0, 2], 9);
        }

        [Fact]
        public void ServiceTimeAndItsScvAreAggregatedOverJobsByFlow()
        {
            // Stage 0: equal flows with t = 1 and 3, SCV 0: t_s = 2, SCV = (1+9)/2 / 4 - 1. Stage 1 is idle.
            InstanciaJobshop shop = new InstanciaJobshop { n_jobs = 2, n_stages = 2 };
            shop.lambda = new double[,] { { 4, 0 }, { 4, 0 } };
            shop.pt = new double[,] { { 1, 5 }, { 3, 5 } };
            // Stage 1's times of 5 and SCVs of 1 carry no weight because no flow reaches it.
            shop.theta_pt = new double[,] { { 0, 1 }, { 0, 1 } };

            shop.ComputeAggregatedVarServiceTime();

            Assert.Equal(new double[] { 2, 0 }, shop.aggregated_pt);
            Assert.Equal(0.25, shop.aggregated_theta_pt[0], 9);
            // With zero flow the idle stage gets 0 for both the time and the SCV.
            Assert.Equal(0, shop.aggregated_theta_pt[1]);
        }

        [Fact]
        public void QueueTimeFollowsTheGGcApproximation()
        {
            // rho = 0.5, both SCVs 1, t_s = 1: one machine gives 1; two give 0.5^(sqrt(6)-1) / 1.
            InstanciaJobshop shop = new InstanciaJobshop { n_stages = 2, machines_per_stage = new List<int> { 1, 2 } };
            // machines_per_stage gives the server count c of each stage; the two stages differ
            // only in it.
            shop.aggregated_theta_pt = new double[] { 1, 1 };
            shop.aggregated_theta_lambda = new double[] { 1, 1 };
            shop.aggregated_pt = new double[] { 1, 1 };
            shop.aggregated_rho = new double[] { 0.5, 0.5 };

            shop.ComputeQT();

            Assert.Equal(1, shop.qt[0], 9);
            // sqrt(6) - 1 is about 1.449, and 0.5^1.449 is about 0.366.
            Assert.Equal(0.36615, shop.qt[1], 5);
        }

        [Fact]
        public void FmsTakesFlowsFromProductMixAndAveragesRepeatedVisits()
        {
            string file = Shell.TempFile(string.Join("\n",
                "[JOBS=2]", "[MHS=1]", "[SUM_AVG_INPUT_FLOW=10]", "[PRODUCT_MIX=0.3,0.7]", "[VAR_INPUT_FLOW=1,1]",
                "[MACHINES_STAGE=1,1]", "[ROUTING_INFO=0,1,0;1]", "[MHS_AVG_PROCESSING_TIMES=0.1]",
                "[MHS_VAR_PROCESSING_TIMES=1]", "[TIME_TRAVELLING_MATRIX=0,1,1;1,0,1;1,1,0]",
                "[AVG_PROCESSING_TIMES=2,5,4;3]", "[VAR_PROCESSING_TIMES=0,1,0;1]"));

            // The returned job shop has one stage per workstation plus the MHS as the last stage,
            // index 2 here.
            InstanciaJobshop shop = new InstanciaFMS(file).TransformsFMS();

            // Job 0 enters through the MHS (stage 2) at 0.3 * 10.
            Assert.Equal(3, shop.gamma[0, 2], 9);
            // Job 1 gets the remaining 0.7 of the 10 units of input.
            Assert.Equal(7, shop.gamma[1, 2], 9);
            // Visits of 2 and 4 with SCV 0: t = 3, E[t^2] = 10, SCV = 10/9 - 1.
            Assert.Equal(3, shop.pt[0, 0], 9);
            Assert.Equal(1.0 / 9, shop.theta_pt[0, 0], 9);
            // Job 1 never visits stage 0, so its time there stays 0.
            Assert.Equal(0, shop.pt[1, 0]);
            // Of job 0's 4 MHS trips, 2 go to stage 0, 1 to stage 1, and the last one leaves.
            Assert.Equal(0.5, shop.routing_info[0, 2, 0], 9);
            // Routing 0,1,0 has three operations plus the entry trip, giving 4 MHS trips, and the
            // remaining 0.25 is the exit.
            Assert.Equal(0.25, shop.routing_info[0, 2, 1], 9);
            Assert.Equal("MHS", shop.name_stage[2]);
        }

        [Fact]
        public void FmsOwnServiceAndQueueTimesGiveTheMhsItsTimeAndServers()
        {
            // The last slot is the MHS: t = 0.2 for every job, 2 servers, as in the job shop that
            // TransformsFMS builds.
            InstanciaFMS fms = new InstanciaFMS(Shell.Example("fms.txt"));
            InstanciaJobshop shop = fms.TransformsFMS();
            // The transformed shop provides the aggregated SCVs passed to the FMS's own ComputeQT
            // and the reference queue time it must match.
            shop.ComputeQT();

            double[] aggr_pt = fms.ComputeAggregatedServiceTime(fms.ComputeLambda());
            double[] qt = fms.ComputeQT(aggr_pt, fms.ComputeAggrLambda(), shop.aggregated_theta_pt, shop.aggregated_theta_lambda);

            Assert.Equal(0.2, aggr_pt[2], 9);
            Assert.Equal(shop.aggregated_pt[1], aggr_pt[1], 9);
            // Equal MHS queue times show that the FMS side uses the same 2 servers.
            Assert.Equal(shop.qt[2], qt[2], 9);
        }

        [Fact]
        public void UnstableWorkstationIsReportedAsInfinite()
        {
            // Stage 1: lambda = 1, t = 1.2, one machine, so rho = 1.2.
            string file = Shell.TempFile(string.Join("\n",
                "[JOBS=1]", "[MACHINES_STAGE=1,1]", "[STAGE_NAMES=Ok,Slow]", "[INPUT_FLOW=1,0]", "[VAR_INPUT_FLOW=1,0]",
                "[PROCESSING_TIMES=0.5,1.2]", "[VAR_PROCESSING_TIMES=1,1]", "[ROUTING_INFO=0,1;0,0]"));

            // Type 0 reads the file as a job shop.
            string output = Shell.Run(file, "0");

            Assert.Contains("Bottleneck is workstation 1.", output);
            Assert.Contains("1.2000    ***unstable wks.(infinite values)***", output);
            Assert.Contains("**********unstable system**********", output);
            // Column 8 is rho: for Ok it is 1 * 0.5 on one machine, so a stable stage still gets a
            // finite row.
            Assert.Equal("0.5000", Shell.Row(output, "Ok")[8]);
        }

        [Fact]
        public void SalidaWritesListsAndMatricesInTheBracketedFormat()
        {
            string file = Path.GetTempFileName();
            // The stale content must be gone afterwards, so Salida replaces the file rather than
            // appending to it.
            File.WriteAllText(file, "stale");

            // A culture with a decimal comma must not change the format.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Salida salida = new Salida(file);
                salida.EscribeDouble("D", 0.25);
                salida.EscribeArrayDouble("L", new double[] { 1.5, 2 });
                // Each value is divided by the scale: 10/10 and 20/10.
                salida.EscribeArrayDoubleEscalado("E", new double[] { 10, 20 }, 10);
                // Entries are divided element by element: 3/2 and 1/4.
                salida.EscribeArrayDoubleCociente("Q", new double[] { 3, 1 }, new double[] { 2, 4 });
                // Rows are joined by ';' and values by ','.
                salida.EscribeMatrizDouble("M", new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } }, 3, 2);
            }
            finally
            {
                // Restoring the culture keeps later tests unaffected, since tests run one at a
                // time on shared globals.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(new[] { "[D=0.25]", "[L=1.5,2]", "[E=1,2]", "[Q=1.5,0.25]", "[M=1,2;3,4;5,6]" }, File.ReadAllLines(file));
        }
    }
}
