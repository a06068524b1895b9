using System;
using System.Collections.Generic;
using System.Linq;

namespace ShopAnalyzer 
{
    class InstanciaFMS
    {
        public int n_stages; // Number of workstations.
        private List<int> machines_per_stage; // Number of machines per workstation.
        public List<string> name_stage; // Name of each stage. If they are not entered, the index (as a string) will make up the name of the stage.

        private int n_MHS; // Number of MHS (servers).

        private int n_jobs; // Number of different types of jobs.
        public List<string> name_job; // Name of each type of job. If they are not entered, the index (as a string) will make up the name of the type of job.

        private double[,] pt; // Average processing time of job j on workstation s.
        private double[,] theta_pt; // SCV of the processing time of job j on workstation s.
        private string[] valores; // Values of the parameter pt entered by the user (to know whether they map to all jobs, all stations, or both.

        private List<List<int>> routing_info; // routing sequence of each job. (31/07/2018)

        private double[,] time_travelling_matrix; // Travelling times between stages (including the MHS).

        private double ts_MHS; // Avg MHS processing time
        private double theta_ts_MHS; // SCV of the MHS processing time.

        public List<double> gamma; // Average MHS input flows.
        public List<double> theta_gamma; // SCV of the MHS input flows.

        //Constructor
        public InstanciaFMS(string archivo)
        {
            routing_info = new List<List<int>>();

            Cargador cargador = new Cargador(archivo);

            // Loads the number of type of jobs and their names
            n_jobs = cargador.CargaEscalarInt("JOBS");
            this.name_job = cargador.CargaListaString("JOB_NAMES");
            // Names are only kept when there is one per job; otherwise the index is used as the
            // name.
            if ((name_job == null) || ((name_job.Count() != n_jobs)))
            {
                name_job = new List<string>();
                for (int j = 0; j < n_jobs; j++)
                    name_job.Add(j.ToString());
            }

            // Loads the number of MHSs
            n_MHS = cargador.CargaEscalarInt("MHS");

            // Loads the average MHS input flows and their CVs.
            gamma = cargador.CargaListaDouble("AVG_INPUT_FLOW", false);
            // Without AVG_INPUT_FLOW the flows come from SUM_AVG_INPUT_FLOW and PRODUCT_MIX, both
            // of which must then be present.
            if (gamma == null)
            {
                double Lambda = cargador.CargaEscalarDouble("SUM_AVG_INPUT_FLOW");
                gamma = cargador.CargaListaDouble("PRODUCT_MIX", true);
                // PRODUCT_MIX is taken as fractions of the total flow. Example: Lambda=10 and a
                // mix of 0.3, 0.7 give gamma 3 and 7.
                for (int j = 0; j < n_jobs; j++) gamma[j] = gamma[j] * Lambda;
            }
            theta_gamma = cargador.CargaListaDouble("VAR_INPUT_FLOW", true);

            // Loads the number of machines of each stage and their names.
            machines_per_stage = cargador.CargaListaInt("MACHINES_STAGE");
            n_stages = machines_per_stage.Count();
            name_stage = cargador.CargaListaString("STAGE_NAMES");
            // Names are only kept when there is one per stage; otherwise the index is used as the
            // name.
            if ((name_stage == null) || ((name_stage.Count() != n_stages)))
            {
                name_stage = new List<string>();
                for (int i = 0; i < n_stages; i++)
                    name_stage.Add(i.ToString());
            }

            // Loads the routing sequence of each job
            routing_info = cargador.CargaListaListaInt("ROUTING_INFO", n_jobs, "JOBS");

            // Loads the MHS' average service time and their CVs.
            ts_MHS = cargador.CargaEscalarDouble("MHS_AVG_PROCESSING_TIMES");
            theta_ts_MHS = cargador.CargaEscalarDouble("MHS_VAR_PROCESSING_TIMES");
            // Has one extra row and column beyond the stages, sized so the MHS fits as an
            // additional node.
            time_travelling_matrix = cargador.CargaMatrizDouble("TIME_TRAVELLING_MATRIX", n_stages + 1, n_stages + 1, "STAGES", "STAGES");
            

            // Loads the processing times of the jobs and SCV's
            // ... and LOADING the AVERAGE PT MATRIX
            List<List<double>> va = cargador.CargaListaListaDouble("AVG_PROCESSING_TIMES", n_jobs, "JOBS");

            // Stage indices in routing_info are 0-based; a value outside 0..n_stages-1 is not
            // matched to any stage.
            pt = new double[n_jobs, n_stages];
            // Mapping
            for (int j = 0; j < n_jobs; j++)
            {
                for (int n = 0; n < n_stages; n++)
                {
                    double sum = 0;
                    int count = 0;
                    // A job may visit the same stage several times; pt holds the mean of those
                    // visits, and stays 0 for stages the job never visits.
                    for (int s = 0; s < routing_info[j].Count; s++)
                    {
                        if (routing_info[j][s] == n)
                        {
                            sum = sum + va[j][s];
                            count++;
                        }
                    }
                    if (count == 0)
                    {
                        pt[j, n] = 0;
                    }
                    else
                    {
                        pt[j, n] = sum / count;
                    }
                }
            }
            // ... and LOADING the SCV PT MATRIX
            List<List<double>> vb = cargador.CargaListaListaDouble("VAR_PROCESSING_TIMES", n_jobs, "JOBS");

            theta_pt = new double[n_jobs, n_stages];
            // Mapping
            for (int j = 0; j < n_jobs; j++)
            {
                for (int n = 0; n < n_stages; n++)
                {
                    double sum = 0;
                    int count = 0;
                    for (int s = 0; s < routing_info[j].Count; s++)
                    {
                        if (routing_info[j][s] == n)
                        {
                            // va and vb are indexed by position in the routing, so both lists must
                            // have the same length as routing_info[j].
                            sum = sum + (vb[j][s] + 1) * va[j][s] * va[j][s];
                            count++;
                        }
                    }
                    if (count == 0)
                    {
                        theta_pt[j, n] = 0;
                    }
                    else
                    {
                        // Aggregates repeated visits by moment matching: the second moment of each
                        // visit is (scv+1)*t^2, these are averaged and the SCV is recovered as
                        // E[t^2]/E[t]^2 - 1. Example: visits of 2 and 4 with SCV 0 give E[t^2]=10,
                        // pt=3, so theta=10/9-1≈0.111. Requires pt[j,n] from the loop above, so
                        // that loop must run first.
                        theta_pt[j, n] = sum / (count * pt[j, n] * pt[j, n]) - 1;
                    }
                }
            }
        }

        // Computes the Lambda_j / Gamma_j
        public double[] ComputeAggrLambda()
        {
            // Index n_stages holds the MHS. Each operation is followed by one MHS trip, and one
            // more trip brings the job in, so the MHS flow is the sum over stages plus the total
            // input flow.
            double[] lambda = new double[n_stages + 1];

            for (int i = 0; i < n_stages; i++)
            {
                lambda[i] = 0;
                // A stage listed k times in a job's routing receives k*gamma[j].
                for (int j = 0; j < n_jobs; j++) lambda[i] = lambda[i] + routing_info[j].Where(x => x == i).Count() * this.gamma[j];
                lambda[n_stages] = lambda[n_stages] + lambda[i];
            }
            lambda[n_stages] = lambda[n_stages] + gamma.Sum();

            return lambda;
        }

        /// <summary>
        /// Returns the flow of job j through each stage, with index n_stages for the MHS, which the
        /// job visits once per operation plus once on entry.
        /// </summary>
        public double[,] ComputeLambda()
        {
            double[,] lambda = new double[n_jobs, n_stages + 1];

            for (int j = 0; j < n_jobs; j++)
            {
                lambda[j, n_stages] = 0;
                for (int i = 0; i < n_stages; i++)
                {
                    lambda[j, i] = routing_info[j].Where(x => x == i).Count() * this.gamma[j];
                    lambda[j, n_stages] = lambda[j, n_stages] + lambda[j, i];
                }
                // The extra gamma[j] is the first MHS trip that brings the job into the system.
                lambda[j, n_stages] = lambda[j, n_stages] + this.gamma[j];
            }

            return lambda;
        }

        /// <summary>
        /// Builds the same job shop as TransformsFMS, runs the full analysis on it, prints a table
        /// per workstation and returns the SCV of the arrivals. The aggr_lambda argument must come
        /// from ComputeAggrLambda with the MHS in the last slot.
        /// </summary>
        public double[] ComputeVarLamba(double[,] lambda, double[] aggr_lambda)
        {
            InstanciaJobshop jobshop = new InstanciaJobshop();
            jobshop.n_stages = this.n_stages + 1;
            jobshop.n_jobs = this.n_jobs;
            jobshop.routing_info = new double[n_jobs, n_stages + 1, n_stages + 1];
            for (int j = 0; j < n_jobs; j++)
            {
                for (int i = 0; i < n_stages; i++)
                {
                    for (int n = 0; n < n_stages; n++)
                    {
                        jobshop.routing_info[j, i, n] = 0;
                    }
                    // Every stage sends all of its output back to the MHS.
                    jobshop.routing_info[j, i, n_stages] = 1;
                }
                for (int i = 0; i < n_stages; i++)
                {
                    // Dividing by routing length + 1 spreads the MHS departures over the stages in
                    // proportion to visits. The remaining fraction, 1/(length+1), is the exit, so
                    // each row sums to 1 minus that exit share. Example: a routing of 0,1,0 gives
                    // 2/4 to stage 0, 1/4 to stage 1 and 1/4 to the exit.
                    jobshop.routing_info[j, n_stages, i] = ((double)routing_info[j].Where(x => x == i).Count()) / (1 + routing_info[j].Count());
                }
                jobshop.routing_info[j, n_stages, n_stages] = 0;
            }

            jobshop.pt = new double[n_jobs, n_stages + 1];
            jobshop.theta_pt = new double[n_jobs, n_stages + 1];
            jobshop.gamma = new double[n_jobs, n_stages + 1];
            jobshop.theta_gamma = new double[n_jobs, n_stages + 1];
            for (int j = 0; j < n_jobs; j++)
            {
                for (int i = 0; i < n_stages; i++)
                {
                    jobshop.pt[j, i] = this.pt[j, i];
                    jobshop.theta_pt[j, i] = this.theta_pt[j, i];
                    jobshop.gamma[j, i] = 0;
                    jobshop.theta_gamma[j, i] = 0;
                }
                jobshop.pt[j, n_stages] = ts_MHS;
                jobshop.theta_pt[j, n_stages] = theta_ts_MHS;
                // External arrivals enter only through the MHS node, so gamma is zero at every
                // real stage.
                jobshop.gamma[j, n_stages] = gamma[j];
                jobshop.theta_gamma[j, n_stages] = theta_gamma[j];
            }
            jobshop.machines_per_stage = new List<int>();
            for (int i = 0; i < n_stages; i++)
            {
                jobshop.machines_per_stage.Add(machines_per_stage[i]);
            }
            jobshop.machines_per_stage.Add(n_MHS);

            // The order matters: aggregated_pt is computed before rho, and the variance of the
            // arrivals needs the aggregated gamma and the service SCV first.
            jobshop.ComputeAggregatedServiceTime();
            double[] aggr_pt = jobshop.aggregated_pt;
            double[] aggr_rho = jobshop.ComputeRho(aggr_lambda, aggr_pt);
            jobshop.ComputeAggregatedVarGamma();
            jobshop.ComputeAggregatedGamma();
            jobshop.ComputeAggregatedVarServiceTime();
            double[] aggr_theta_service = jobshop.aggregated_theta_pt;
            jobshop.ComputeVarLambda();
            double[] varlambda = jobshop.aggregated_theta_lambda;
            jobshop.ComputeQT();
            jobshop.ComputeCT();
            jobshop.ComputeWIP();
            Console.WriteLine("Wkst.   t_s         theta_s    lambda     theta_a    rho     qt     ct      wip");
            Console.WriteLine("-------------------------------------------------------------------------------------------------");
            for (int i = 0; i < n_stages + 1; i++)
            {
                Console.WriteLine(" #{0,2}     {1:N4}     {2:N4}     {3:N4}     {4:N4}     {5:N4}     {6:N4}     {7:N4}     {8:N4}", i, aggr_pt[i], aggr_theta_service[i], aggr_lambda[i], varlambda[i], aggr_rho[i], jobshop.qt[i], jobshop.ct[i], jobshop.w[i]);
            }

            return varlambda;
        }

        /// <summary>
        /// Weights the service time of each job by its share of the stage flow. The loop runs to
        /// n_stages inclusive, so lambda must have n_stages+1 columns; the last one, the MHS, takes
        /// ts_MHS as every job's time.
        /// </summary>
        public double[] ComputeAggregatedServiceTime(double[,] lambda)
        {
            double[] aggregated_service = new double[n_stages + 1];

            // Aggregated service (t_S)
            double[] aggrlambda = ComputeAggrLambda();
            for (int j = 0; j < (n_stages + 1); j++)
            {
                for (int i = 0; i < n_jobs; i++)
                {
                    aggregated_service[j] = aggregated_service[j] + lambda[i, j] / aggrlambda[j] * (j < n_stages ? pt[i, j] : ts_MHS);
                }
            }

            return aggregated_service;
        }
        /// <summary>
        /// Approximates the multi-server queue time as ((ca²+cs²)/2)·t·u^(sqrt(2(m+1))-1)/(m(1-u))
        /// with u=λt/m. It needs u&lt;1 and at least one machine at each index; the last index, the
        /// MHS, has n_MHS servers.
        /// </summary>
        public double[] ComputeQT(double[] aggr_service_time, double[] aggr_lambda, double[] theta_service_time, double[] theta_lambda)
        {
            double[] qt = new double[n_stages + 1];

            for (int i = 0; i < n_stages + 1; i++)
            {
                int m = (i < n_stages) ? machines_per_stage[i] : n_MHS;
                qt[i] = ((theta_service_time[i] + theta_lambda[i]) / 2.0) *
                                aggr_service_time[i] *
                                Math.Pow(aggr_lambda[i] * aggr_service_time[i] / m, Math.Sqrt(2 * m + 2) - 1) /
                                (m * (1 - aggr_lambda[i] * aggr_service_time[i] / m));
            }

            return qt;
        }
        /// <summary>
        /// Builds the equivalent job shop: the real stages keep their data, and an extra stage
        /// named "MHS" with n_MHS servers handles all transport between them.
        /// </summary>
        public InstanciaJobshop TransformsFMS()
        {
            // SET UP THE INSTANCE.
            InstanciaJobshop jobshop = new InstanciaJobshop();
            jobshop.n_stages = this.n_stages + 1;
            jobshop.name_stage = new List<string>();
            for (int i = 0; i < n_stages; i++)
            {
                jobshop.name_stage.Add(name_stage[i]);
            }
            jobshop.name_stage.Add("MHS");
            jobshop.n_jobs = n_jobs;
            jobshop.name_job = new List<string>();
            for (int i = 0; i < n_jobs; i++)
            {
                jobshop.name_job.Add(name_job[i]);
            }

            jobshop.routing_info = new double[n_jobs, n_stages + 1, n_stages + 1];
            for (int j = 0; j < n_jobs; j++)
            {
                for (int i = 0; i < n_stages; i++)
                {
                    for (int n = 0; n < n_stages; n++)
                    {
                        jobshop.routing_info[j, i, n] = 0;
                    }
                    jobshop.routing_info[j, i, n_stages] = 1;
                }
                for (int i = 0; i < n_stages; i++)
                {
                    jobshop.routing_info[j, n_stages, i] = ((double)routing_info[j].Where(x => x == i).Count()) / (1 + routing_info[j].Count());
                }
                jobshop.routing_info[j, n_stages, n_stages] = 0;
            }

            jobshop.pt = new double[n_jobs, n_stages + 1];
            jobshop.theta_pt = new double[n_jobs, n_stages + 1];
            jobshop.gamma = new double[n_jobs, n_stages + 1];
            jobshop.theta_gamma = new double[n_jobs, n_stages + 1];
            for (int j = 0; j < n_jobs; j++)
            {
                for (int i = 0; i < n_stages; i++)
                {
                    jobshop.pt[j, i] = this.pt[j, i];
                    jobshop.theta_pt[j, i] = this.theta_pt[j, i];
                    jobshop.gamma[j, i] = 0;
                    jobshop.theta_gamma[j, i] = 0;
                }
                jobshop.pt[j, n_stages] = ts_MHS;
                jobshop.theta_pt[j, n_stages] = theta_ts_MHS;
                jobshop.gamma[j, n_stages] = gamma[j];
                jobshop.theta_gamma[j, n_stages] = theta_gamma[j];
            }
            jobshop.machines_per_stage = new List<int>();
            for (int i = 0; i < n_stages; i++)
            {
                jobshop.machines_per_stage.Add(machines_per_stage[i]);
            }
            jobshop.machines_per_stage.Add(n_MHS);

            return jobshop;
        }
    }
}
