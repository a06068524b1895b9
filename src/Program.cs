/*
 * Reads a shop description from a file and runs a queueing analysis of it. Type 0 builds an
 * InstanciaJobshop straight from the file; if the file gives transportation times, the derived
 * instance from GetInstanciaJobshopTransportation is analysed instead. Type 1 loads an
 * InstanciaFMS and turns it into a job shop with the material handling system added as a final
 * stage. Each branch runs its Compute calls before any printing. The console printers and
 * PrintOutputFile read fields such as qt, ct, w and aggregated_rho that those calls fill.
 */
using System;
using System.Linq;

namespace ShopAnalyzer
{
    class Program
    {
        static void Main(string[] args)
        {
            // CultureInfo.Clone returns a writable copy, so the separator can be changed. Setting
            // it as the thread culture makes formats like {0:N4} print a dot whatever the
            // machine's regional settings are.
            var customCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = "."; // Decimal separator as a dot
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;

            Console.WriteLine("ShopAnalyzer (v0.3) -  © Example Author 2018-2020");
            Console.WriteLine("This is a prototype console executable to analyse the main state variables of a general shop.\n");

            // Any count other than two or three arguments only prints the usage text, and no
            // analysis runs.
            if ((args.Length != 2) && (args.Length != 3))
            {
                // This number of parameters is not correct.
                Console.WriteLine("The number of arguments in the program is not correct.");
                Console.WriteLine("Usage: ShopAnalyzer file_shop type_shop [output_file]\n");
                Console.WriteLine("file_shop - A text file containing the main data of a shop");
                Console.WriteLine("type_shop - A number containing the type of shop entered: 0: general job shop, 1: Flexible Manufacturing System (FMS)");
                Console.WriteLine("[output_file] - A filename where the output of the analysis is dumped");
            }
            else
            {
                // int.Parse throws on a non-numeric type. Numbers other than 0 and 1 reach the
                // default case, which ends the program with no output.
                int tipo_shop = int.Parse(args[1]);
                switch (tipo_shop)
                {
                    case 0:
                        InstanciaJobshop instance = new InstanciaJobshop(args[0]);
                        // When transportation times are given, the analysis runs on the derived
                        // instance instead.
                        if (instance.transportation_time != null)
                        {// Considers the transportation time
                            // From here on only instance2 is analysed and printed; the instance
                            // read from the file is not used again.
                            InstanciaJobshop instance2 = instance.GetInstanciaJobshopTransportation();

                            instance2.ComputeLambda();
                            instance2.ComputeVarLambda();
                            instance2.ComputeWIP();
                            instance2.ComputeAggregatedVarDepartures();
                            // A third argument sends the results to that file instead of the
                            // console. Only the console path prints the probability and
                            // flow-intensity matrices in this branch.
                            if (args.Length == 2)
                            {
                                Console.WriteLine();
                                instance2.PrintAggregatedState();
                                Console.WriteLine();
                                instance2.PrintProcessVariablesJobByJob();
                                Console.WriteLine();
                                instance2.PrintDissaggregatedFlows();
                            }
                            else
                            {
                                PrintOutputFile(instance2, args[2]);
                            }
                        } else
                        {// It doesn't consider the transportation time
                            instance.ComputeLambda();
                            instance.ComputeVarLambda();
                            instance.ComputeWIP();
                            instance.ComputeAggregatedVarDepartures();
                            Console.WriteLine("Bottleneck is workstation " + instance.ComputeBottleneck().ToString() + ". Capacity of the system: th*= {0,9:0.0000000} units/time unit.", instance.ComputeCapacity());
                            if (args.Length == 2)
                            {
                                Console.WriteLine();
                                instance.PrintAggregatedState();
                                Console.WriteLine();
                                instance.PrintProcessVariablesJobByJob();
                                Console.WriteLine();
                                instance.PrintDissaggregatedFlows();
                                Console.WriteLine();
                                instance.PrintAggregatedProbabilityMatrix();
                                instance.PrintFlowIntensityMatrix();
                            }
                            else
                            {
                                PrintOutputFile(instance, args[2]);
                            }
                        }
                        break;
                    case 1:
                        InstanciaFMS instanceFMS = new InstanciaFMS(args[0]);
                        // The FMS becomes a job shop with n_stages+1 stages; the last is named
                        // "MHS", has n_MHS servers and ts_MHS as its time. External arrivals enter
                        // only at the MHS. Every stage routes to the MHS with probability 1. From
                        // the MHS, stage i gets its count in the route divided by route length
                        // plus one. Example: route [0,2,0] gives stage 0 2/4=0.5 and stage 2 1/4,
                        // and the remaining 0.25 leaves the system.
                        InstanciaJobshop instance3 = instanceFMS.TransformsFMS(); //transformation FMS to Jobshop
                        // This branch calls each aggregated step itself, from service time and
                        // utilisation through queue time, cycle time and WIP. The bottleneck and
                        // capacity below read aggregated_rho, aggregated_lambda and aggregated_pt.
                        instance3.ComputeAggregatedServiceTime();
                        instance3.ComputeAggregatedRho();
                        instance3.ComputeAggregatedVarGamma();
                        instance3.ComputeAggregatedGamma();
                        instance3.ComputeAggregatedVarServiceTime();
                        instance3.ComputeVarLambda();
                        instance3.ComputeQT();
                        instance3.ComputeCT();
                        instance3.ComputeWIP();
                        instance3.ComputeAggregatedVarDepartures();
                        // Array.IndexOf returns the first index holding the maximum utilisation,
                        // so a tie picks the lowest stage. That can be the MHS at the last index.
                        // Capacity scales total external arrivals by m/(λ·t) at that stage.
                        // Example: m=2, arrivals summing to 1, λ=3, t=0.5 gives 2·1/1.5 ≈ 1.3333.
                        int pos_bottleneck = Array.IndexOf(instance3.aggregated_rho, instance3.aggregated_rho.Max());
                        // Capacity of the system
                        double system_capacity = instance3.machines_per_stage[pos_bottleneck] * instance3.aggregated_gamma.Sum() /
                                                (instance3.aggregated_lambda[pos_bottleneck] * instance3.aggregated_pt[pos_bottleneck]);
                        // The stage name comes from the transformed instance, so a bottleneck at
                        // the handling system prints as "MHS".
                        Console.WriteLine("Bottleneck is workstation " + instance3.name_stage[pos_bottleneck] + ". Capacity of the system: th*= {0,9:0.0000000} units/time unit.", system_capacity);
                        if (args.Length == 2)
                        {
                            Console.WriteLine();
                            instance3.PrintAggregatedState();
                            Console.WriteLine();
                            instance3.PrintProcessVariablesJobByJob();
                            Console.WriteLine();
                            instance3.PrintDissaggregatedFlows();
                            // Routing is printed job by job only for the FMS console output.
                            for (int j = 0; j < instance3.n_jobs; j++)
                            {
                                instance3.PrintRoutingInfo(j);
                            }
                            instance3.PrintAggregatedProbabilityMatrix();
                        }
                        else
                        {
                            PrintOutputFile(instance3, args[2]);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the results as named entries through Salida, in three groups: system totals,
        /// per-workstation arrays, then per-job arrays. It only reads fields, so the instance must
        /// already have gone through its Compute calls.
        /// </summary>
        private static void PrintOutputFile(InstanciaJobshop instancia_jobshop, string nombre_archivo_salida)
        {
            Salida salida = new Salida(nombre_archivo_salida);

            // Prints the system level performance measures.
            salida.EscribeDouble("SYSTEM_CAPACITY", instancia_jobshop.ComputeCapacity());
            salida.EscribeDouble("SYSTEM_T0", instancia_jobshop.ComputeProcessVariable(instancia_jobshop.aggregated_pt));
            salida.EscribeDouble("SYSTEM_QT", instancia_jobshop.ComputeProcessVariable(instancia_jobshop.qt));
            salida.EscribeDouble("SYSTEM_CT", instancia_jobshop.ComputeProcessVariable(instancia_jobshop.ct));
            salida.EscribeDouble("SYSTEM_WIP", instancia_jobshop.w.Sum());
            // The system x-factor is cycle time over raw processing time, both taken from
            // ComputeProcessVariable.
            salida.EscribeDouble("SYSTEM_X_FACTOR", instancia_jobshop.ComputeProcessVariable(instancia_jobshop.ct) / instancia_jobshop.ComputeProcessVariable(instancia_jobshop.aggregated_pt));

            // Printing of the workstations measures.
            salida.EscribeArrayDouble("WORKSTATION_LAMBDA", instancia_jobshop.aggregated_lambda);
            salida.EscribeArrayDoubleEscalado("WORKSTATION_ALPHA", instancia_jobshop.aggregated_lambda, instancia_jobshop.aggregated_gamma.Sum());

            salida.EscribeArrayDouble("WORKSTATION_THETA_A", instancia_jobshop.aggregated_theta_lambda);
            salida.EscribeArrayDouble("WORKSTATION_THETA_D", instancia_jobshop.aggregated_theta_departures);
            salida.EscribeArrayDouble("WORKSTATION_RHO", instancia_jobshop.aggregated_rho);
            salida.EscribeArrayDouble("WORKSTATION_QT", instancia_jobshop.qt);
            salida.EscribeArrayDouble("WORKSTATION_CT", instancia_jobshop.ct);
            salida.EscribeArrayDouble("WORKSTATION_WIP", instancia_jobshop.w);
            salida.EscribeArrayDoubleCociente("WORKSTATION_X_FACTOR", instancia_jobshop.ct, instancia_jobshop.aggregated_pt);

            // Written as a square n_stages by n_stages matrix; for an FMS this includes the MHS
            // row and column.
            salida.EscribeMatrizDouble("WORKSTATION_PROBABILITY_MATRIX", instancia_jobshop.aggregated_p, instancia_jobshop.n_stages, instancia_jobshop.n_stages);

            // Prints the job measures
            double[] lambda_job = new double[instancia_jobshop.n_jobs];
            // Each job's rate is the sum of its external arrivals over all stages. For a
            // transformed FMS only the MHS column is non-zero, so this equals that job's gamma.
            for (int j = 0; j < instancia_jobshop.n_jobs; j++)
            {
                lambda_job[j] = 0;
                for (int i = 0; i < instancia_jobshop.n_stages; i++) lambda_job[j] = lambda_job[j] + instancia_jobshop.gamma[j, i];
            }
            salida.EscribeArrayDouble("JOB_LAMBDA", lambda_job);
            salida.EscribeArrayDouble("JOB_QT", instancia_jobshop.ComputeProcessVariableJobByJob(instancia_jobshop.qt));
            salida.EscribeArrayDouble("JOB_CT", instancia_jobshop.ComputeProcessVariableJobByJob(instancia_jobshop.ct));
            salida.EscribeArrayDouble("JOB_T0", instancia_jobshop.ComputeProcessVariableJobByJob(instancia_jobshop.aggregated_pt));
            salida.EscribeArrayDoubleCociente("JOB_X_FACTOR", instancia_jobshop.ComputeProcessVariableJobByJob(instancia_jobshop.ct), instancia_jobshop.ComputeProcessVariableJobByJob(instancia_jobshop.aggregated_pt));

            // Per-job flow at each workstation, written as n_jobs rows by n_stages columns.
            salida.EscribeMatrizDouble("JW_LAMBDA", instancia_jobshop.lambda, instancia_jobshop.n_jobs, instancia_jobshop.n_stages);
        }

    }
}
