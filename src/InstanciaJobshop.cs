/*
 * Models a job shop with several product types and stages as a network of queues. It computes
 * per-stage flows, variabilities, utilizations, queue and cycle times and WIP. The file
 * constructor reads the data once from a key-value text file. Results live in array fields that
 * start null, and most Compute methods that need another result call its method when that field is
 * still null, so callers can ask for ComputeQT, ComputeCT or ComputeWIP and let the chain run back
 * to ComputeLambda. ComputeCoefficents solves the flow and arrival-variability linear systems in
 * place. Transportation is modelled by a second, single-job instance in which every ordered pair
 * of distinct stages becomes an extra one-machine stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ShopAnalyzer
{
    /// <summary>
    /// An instance of a jobshop.
    /// </summary>
    /// <remarks>It includes all the data and results of the queueing analysis.</remarks>
    class InstanciaJobshop
    {
        // VARIABLES
        // DATA
        // production system configuration data
        public int n_stages;  // number of stages (or workstations or production steps) in the process
        /// <summary>
        /// Each entry is the number of parallel machines c at a stage, used as a divisor in
        /// utilization and under square roots in the variability formulas; its Count sets n_stages
        /// in the file constructor.
        /// </summary>
        public List<int> machines_per_stage;  //it is a list instead of an array because may be used as an input to a ListView
        /// <summary>
        /// Used for printing and to build the 'from-&gt;to' names of transport stages.
        /// </summary>
        public List<String> name_stage; //list of the names of the stages
                                        // flow at input (linear system solved to obtain aggregate arrival rate)
                                        // gamma[productype,stage] = flow of product type at stage
        public double[,] gamma;
        /// <summary>
        /// Per job and stage, the variability of external arrivals; ComputeAggregatedVarGamma
        /// averages it over jobs, weighted by gamma.
        /// </summary>
        public double[,] theta_gamma;

        // jobs or product types configuration data
        public int n_jobs; // number of products types
        /// <summary>
        /// Job names used by the print methods, indexed like the first dimension of gamma and pt.
        /// </summary>
        public List<String> name_job;
        // routing[i,j,k] = prob. of product type i moving from stage j to k
        public double[,,] routing_info;

        // service times  
        // pt[productype,stage] = processing time of product type at stage
        public double[,] pt;
        /// <summary>
        /// Per job and stage processing-time variability, used as a squared coefficient of
        /// variation: ComputeAggregatedVarServiceTime takes pt²·(theta_pt+1) as the second moment.
        /// </summary>
        public double[,] theta_pt;

        // transportation times
        // transportation_time[stagei,stagej] = time from stage i to stage j
        // for unlimited transportation capacity
        public double[,] transportation_time;
        /// <summary>
        /// Variability of each transportation time; only entries off the diagonal are read, when
        /// they are copied into the transport stages of the expanded instance.
        /// </summary>
        public double[,] theta_transportation_time;
        /// <summary>
        /// When true, GetInstanciaJobshopTransportation presets zero utilization for transport
        /// stages so they add no queueing; otherwise their utilization comes from their own flows
        /// on one machine.
        /// </summary>
        public bool unlimited_transportation_capacity;
        // for limited transportation capacity, the model transforms (see)
        // the model that will be solved it that providing the right results

        // RESULTS

        // flows computed trough job flow balance equations
        // lambda[productype,stage] = flow of product types arriving at stages
        public double[,] lambda;
        /// <summary>
        /// Total arrival rate per stage over all jobs, including re-visits, so it can exceed the
        /// external input.
        /// </summary>
        public double[] aggregated_lambda;
        /// <summary>
        /// Arrival variability per stage (theta_a in the printed table), solved from the linear
        /// system in ComputeVarLambda.
        /// </summary>
        public double[] aggregated_theta_lambda;

        // gamma is both, data and result
        public double[] aggregated_gamma;
        /// <summary>
        /// Gamma-weighted mean of theta_gamma per stage; 0 where a stage has no external input.
        /// </summary>
        public double[] aggregated_theta_gamma;

        // pt is both, data and result
        public double[] aggregated_pt;
        /// <summary>
        /// Variability of the mixed service time per stage, from the first two moments of the job
        /// mix.
        /// </summary>
        public double[] aggregated_theta_pt;

        // utilization factor (from Factory Physics section 8.4)
        public double[] aggregated_rho;

        // aggregated routing probabilities (from Factory Physics section 8.4.2)
        public double[,] aggregated_p;

        // variance of departures (from Factory Physics section 8.4.3)
        public double[] aggregated_theta_departures;

        // queueing time
        public double[] qt;

        // cycle time
        public double[] ct;

        // work in process
        public double[] w;

        /// <summary>
        /// Creates an empty instance of a jobshop.
        /// </summary>
        public InstanciaJobshop()
        {
            // All results start null so the lazy checks in the Compute methods see nothing
            // computed yet; data fields keep their defaults and the caller must fill them, as the
            // transportation builders do.
            lambda = null;
            aggregated_lambda = null;
            aggregated_theta_lambda = null;
            aggregated_pt = null;
            aggregated_theta_pt = null;
            aggregated_gamma = null;
            aggregated_theta_gamma = null;
            aggregated_rho = null;
            aggregated_p = null;
            aggregated_theta_departures = null;
            qt = null;
            ct = null;
            w = null;
        }

        /// <summary>
        /// Creates an instance of a jobshop from a file.
        /// </summary>
        /// <param name="archivo">Path to the file that contains the definition of the jobshop.</param>
        /// <remarks>
        /// The file must be a plain-text file, it will be parsed for a number of key-value pairs:
        /// Define the @number_of_jobs with the line '[JOBS=@number_of_jobs]'
        /// Define the @machines per stage with the line '[MACHINES_STAGE=@machines_1, ..., @machines_n]'
        /// Optionally define the names of each stage with the line '[STAGE_NAMES=@name_1, ..., @name_n]', defaults to string form of index
        /// Optionally define the input rate per job and stage with '[INPUT_FLOW=
        ///     @job11_input_rate, ..., @job1n_input_rate;
        ///     ...;
        ///     @jobm1_input_rate, ..., @jobmn_input_rate
        /// ]'
        /// Optionally define the variance coefficient of the input rate per job and stage with '[VAR_INPUT_FLOW=
        ///     @job11_input_rate_var_coeff, ..., @job1n_input_rate_var_coeff;
        ///     ...;
        ///     @jobm1_input_rate_var_coeff, ..., @jobmn_input_rate_var_coeff
        /// ]'
        /// Optionally define the processing rate per job and stage with '[PROCESSING_TIMES=
        ///     @job11_processing_time, ..., @job1n_processing_time;
        ///     ...;
        ///     @jobm1_processing_time, ..., @jobmn_processing_time
        /// ]'
        /// Optionally define the variance coefficient of the processing rate per job and stage with '[VAR_PROCESSING_TIMES=
        ///     @job11_processing_time_var_coeff, ..., @job1n_processing_time_var_coeff;
        ///     ...;
        ///     @jobm1_processing_time_var_coeff, ..., @jobmn_processing_time_var_coeff
        /// ]'
        /// Optionally define the transportation times with '[TRANSPORTATION_TIMES=
        ///     @stage11_transportation_time, ..., @stage1n_transportation_time;
        ///     ...;
        ///     @stagem1_transportation_time, ..., @stagemn_transportation_time
        /// ]'
        /// Optionally define the transportation times variance coefficient '[VAR_TRANSPORTATION_TIMES=
        ///     @stage11_transportation_time_var_coeff, ..., @stage1n_transportation_time_var_coeff;
        ///     ...;
        ///     @stagem1_transportation_time_var_coeff, ..., @stagemn_transportation_time_var_coeff
        /// ]'
        /// Define flag for enabling unlimited transportation capacity with '[UNLIMITED_TRANSPORTATION_CAPACITY=YES]'; any other value, or none, means limited capacity
        /// </remarks>
        public InstanciaJobshop(string archivo)
        {
            // Cargador reads the file; its lineas are also scanned directly below to parse the
            // routing line.
            Cargador cargador = new Cargador(archivo);

            // Counts come first because every matrix loaded afterwards is sized by n_jobs and
            // n_stages.
            n_jobs = cargador.CargaEscalarInt("JOBS");
            machines_per_stage = cargador.CargaListaInt("MACHINES_STAGE");
            // The stage count is the length of the machine list; it is not read as a separate key.
            n_stages = machines_per_stage.Count();
            name_stage = cargador.CargaListaString("STAGE_NAMES");
            // A missing list or one whose length differs from n_stages falls back to index names,
            // e.g. three stages become "0", "1", "2"; job names below follow the same rule.
            if (name_stage == null || name_stage.Count() != n_stages)
            {
                name_stage = new List<string>();
                for (int i = 0; i < n_stages; i++)
                {
                    name_stage.Add(i.ToString());
                }
            }
            name_job = cargador.CargaListaString("JOB_NAMES");
            if (name_job == null || name_job.Count() != n_jobs)
            {
                name_job = new List<string>();
                for (int i = 0; i < n_jobs; i++)
                {
                    name_job.Add(i.ToString());
                }
            }
            n_stages = machines_per_stage.Count();
            // gamma[i,j] is the external input rate of job i at stage j; all four matrices loaded
            // here share the jobs × stages shape.
            gamma = cargador.CargaMatrizDouble("INPUT_FLOW", n_jobs, n_stages, "JOBS", "STAGES");
            theta_gamma = cargador.CargaMatrizDouble("VAR_INPUT_FLOW", n_jobs, n_stages, "JOBS", "STAGES");
            pt = cargador.CargaMatrizDouble("PROCESSING_TIMES", n_jobs, n_stages, "JOBS", "STAGES");
            theta_pt = cargador.CargaMatrizDouble("VAR_PROCESSING_TIMES", n_jobs, n_stages, "JOBS", "STAGES");

            // Routing is parsed by hand: after '=' come n_jobs·n_stages rows separated by ';', and
            // row i·n_stages+j holds job i's comma-separated probabilities of leaving stage j for
            // each stage k. With 2 jobs and 3 stages there are 6 rows of 3 values, and row 4 is
            // job 1 at stage 1.
            string linearoutinginfo = Array.Find(cargador.lineas, s => s.Contains("[ROUTING_INFO="));
            // routing_info then stays null; ComputeLambda and ComputeAggregatedP read it, so the
            // analysis needs this line.
            if (linearoutinginfo == null)
            {
                Console.WriteLine("The routing info has not been specified.");
            }
            else
            {
                // remove brackets
                linearoutinginfo = linearoutinginfo.Replace("]", "");

                string[] complrouting = linearoutinginfo.Split('=');
                string[] allrouting = complrouting[1].Split(';');

                // A row count other than jobs × stages leaves routing_info null.
                if (allrouting.Length != n_jobs * n_stages)
                {
                    Console.WriteLine("The routing info has not been fully specified for all jobs/stages.");
                }
                else
                {
                    routing_info= new double[n_jobs, n_stages, n_stages];
                    string[] split;
                    // The routing_info != null test ends the outer loop after a bad row, since the
                    // break below only leaves the inner loop.
                    for (int i = 0; i < n_jobs && routing_info != null; i++)
                    {
                        for (int j = 0; j < n_stages; j++)
                        {
                            split = (allrouting[i * n_stages + j]).Split(',');

                            if (split.Length != n_stages)
                            {
                                Console.WriteLine("The routing info has not been fully specified for all jobs/stages.");
                                // A short or long row discards the whole routing, as a wrong row count does.
                                routing_info = null;
                                break;
                            }
                            else
                            {
                                for (int k = 0; k < n_stages; k++)
                                {
                                    // Invariant culture makes '.' the decimal separator regardless
                                    // of the machine locale; a malformed number makes Double.Parse
                                    // throw.
                                    routing_info[i, j, k] = Double.Parse(split[k], CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }
            }

            // Both transportation matrices are stages × stages, entry [i,j] belonging to the move
            // from stage i to stage j.
            transportation_time = cargador.CargaMatrizDouble("TRANSPORTATION_TIMES", n_stages, n_stages, "STAGES", "STAGES");
            theta_transportation_time = cargador.CargaMatrizDouble("VAR_TRANSPORTATION_TIMES", n_stages, n_stages, "STAGES", "STAGES");

            unlimited_transportation_capacity = cargador.CargaBinario("UNLIMITED_TRANSPORTATION_CAPACITY");

            // set results to null
            lambda = null;
            aggregated_lambda = null;
            aggregated_theta_lambda = null;
            aggregated_pt = null;
            aggregated_theta_pt = null;
            aggregated_gamma = null;
            aggregated_theta_gamma = null;
            aggregated_rho = null;
            aggregated_p = null;
            aggregated_theta_departures = null;
            qt = null;
            ct = null;
            w = null;
        }

        /// <summary>
        /// Solves X·v = Y by Gaussian elimination without row swaps, leaving v in Y and overwriting
        /// X. For each column k, rows from k down with a nonzero entry there are divided by it, so
        /// that entry counts as 1 without being rewritten; then row k is subtracted from lower
        /// rows. Back substitution uses that implicit unit diagonal. Example: X =
        /// [[1,-0.5],[-1,1]], Y = [1,0]; after column 0, row 1 is [·,-0.5] with Y1 = -1, column 1
        /// gives Y1 = 2, and back substitution gives Y0 = 1 + 0.5·2 = 2.
        /// </summary>
        private void ComputeCoefficents(double[,] X, double[] Y)
        {
            /* 
                this function solves the system. X is transformed into an upper triangular matrix
                in other to do this, we must start form the bottom-left value of the matrix    
                      Y
                  
                0 0 0 0 0 0
                1 1 1 1 1 1
                1 1 1 1 1 1
                1 1 1 1 1 1
                1 1 1 1 1 1 
                1 1 1 1 1 1  X
                
                1 2 3 4 5 6
                7 8 9 0 1 2
                3 4 5 6 7 8
                9 0 1 2 3 4
                5 6 7 8 9 0
                1 2 3 4 5 6  

                
                 i,j           
                 6,0 5,0 4,0 3,0 2,0 1,0 ...  n-1,0
                       then
                 6,1 5,1 4,1 3,1 2,1 1,1 ... n-1,1
                       until                          the column to the left of the diagonal
                    6,n-1 5,n-1 4,n-1 3,n-1 2,n-1
                       then
                    6,n   5,n   4,n   3,n  2,n
                       until...

             */
            int s, i, j, n = Y.Length;

            // this is the most left & down value of the needed form of they array
            for (int k = 0; k < n; k++)
            {
                // s is the next column to the left of diagonal
                s = k + 1;
                i = k;
                while (i < n)
                {
                    // Rows with a zero in column k need no scaling or elimination for it and are
                    // skipped; row k itself is expected to have a nonzero entry here.
                    if (X[i, k] != 0)
                    {
                        j = s;
                        // this is the rest of the first column to the left of the diagonal
                        while (j < n)
                        {
                            // X[i,k] is deliberately left unchanged, so it stays the divisor for
                            // every remaining column and for Y[i] below.
                            X[i, j] /= X[i, k];
                            j++;
                        }
                        Y[i] /= X[i, k];
                    }
                    i++;
                }
                i = s;
                // now that we have the array in a hole diagonal for the "s" row we can construct the upper triangular matrix
                while (i < n)
                {
                    if (X[i, k] != 0)
                    {
                        j = s;
                        while (j < n)
                        {
                            // Both rows carry an implicit 1 in column k, so subtracting cancels
                            // it; X[i,k] is not read again for later columns or in back
                            // substitution.
                            X[i, j] -= X[k, j];
                            j++;
                        }
                        Y[i] -= Y[k];
                    }
                    i++;
                }
            }

            // once the are is presented in and upper triangular matrix we then compute the value of the variables
            for (i = n- 2; i >= 0; i--)
            {
                // Y[n-1] is already final after its scaling; each higher row subtracts the solved
                // unknowns to its right, weighted by its coefficients.
                for (j = n - 1; j >= i+1; j--)
                {
                    Y[i] -= X[i, j] * Y[j];
                }
            }
        }

        /// <summary>
        /// Solves the flow balance λ_k = γ_k + Σ_j λ_j·p_jk separately for each job, with ProbMat =
        /// I − Pᵀ so that ProbMat·λ = γ. Example: gamma [1,0], routing 0→1 with 1 and 1→0 with 0.5
        /// give rows [1,-0.5] and [-1,1] and λ = [2,2]. Needs gamma and routing_info; every later
        /// result depends on this one.
        /// </summary>
        public void ComputeLambda()
        {
            lambda = new double[n_jobs, n_stages];
            double[] par;
            double[,] ProbMat;

            for (int i = 0; i < n_jobs; i++)
            {
                // A fresh copy per job, because ComputeCoefficents overwrites its right-hand side
                // with the solution and gamma must stay intact.
                par = new double[n_stages];
                for (int j = 0; j < n_stages; j++)
                {
                    par[j] = gamma[i, j];
                }

                ProbMat = new double[n_stages, n_stages];
                for (int j = 0; j < n_stages; j++)
                {
                    for (int k = 0; k < n_stages; k++)
                    {
                        // Transposed index: row k gathers the probabilities of arriving at k from
                        // each stage j.
                        ProbMat[k, j] = -routing_info[i, j, k];
                        if (k == j) ProbMat[k, j] += 1;
                    }
                }

                ComputeCoefficents(ProbMat, par);
                for (int j = 0; j < n_stages; j++)
                {
                    lambda[i, j] = par[j];
                }
            }
        }

        /// <summary>
        /// Mean processing time per stage, weighting each job's pt by its share of the stage's
        /// flow. Example: jobs with λ 1 and 3 and pt 2 and 4 give 0.25·2 + 0.75·4 = 3.5. The array
        /// is rebuilt on every call, while lambda and aggregated_lambda are computed only if still
        /// null.
        /// </summary>
        public void ComputeAggregatedServiceTime()
        {
            aggregated_pt = new double[n_stages];
            if (lambda == null) { ComputeLambda(); }
            if (aggregated_lambda == null) { ComputeAggregatedLambda(); }

            for (int i = 0; i < n_stages; i++)
            {
                // An unvisited stage gets 0 instead of a division by zero;
                // ComputeAggregatedVarServiceTime tests for this 0.
                if (aggregated_lambda[i] == 0)
                {
                    aggregated_pt[i] = 0;
                }
                else
                {
                    for (int j = 0; j < n_jobs; j++)
                    {
                        aggregated_pt[i] += (lambda[j, i] / aggregated_lambda[i]) * pt[j, i];
                    }
                }
            }
        }

        /// <summary>
        /// Sums lambda over jobs per stage; the array is rebuilt on every call.
        /// </summary>
        public void ComputeAggregatedLambda() 
        {
            aggregated_lambda = new double[n_stages];
            if (lambda == null) { ComputeLambda(); }
            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_jobs; j++)
                {
                    aggregated_lambda[i] += lambda[j, i];
                }
            }            
        }


        /// <summary>
        /// Utilization per stage, λ·t_e/c; e.g. λ 2, t_e 0.8 and two machines give 0.8. It runs
        /// only while aggregated_rho is null, so an existing array, such as the one
        /// GetInstanciaJobshopTransportation presets, is kept and not refreshed when flows change.
        /// </summary>
        public void ComputeAggregatedRho()
        {
            if (aggregated_rho == null)
            {
                aggregated_rho = new double[n_stages];
                if (aggregated_lambda == null) { ComputeAggregatedLambda(); }
                if (aggregated_pt == null) { ComputeAggregatedServiceTime(); }
                for (int i = 0; i < n_stages; i++)
                {
                    aggregated_rho[i] = aggregated_lambda[i] * aggregated_pt[i] / machines_per_stage[i];
                }
            }
        }

        /// <summary>
        /// Same utilization formula on caller-supplied arrays of n_stages entries, returned without
        /// touching aggregated_rho.
        /// </summary>
        public double[] ComputeRho(double[] agg_lambda, double[] agg_ts)
        {
            double[] rho = new double[n_stages];
            for (int i = 0; i < n_stages; i++)
            {
                rho[i] = agg_lambda[i] * agg_ts[i] / machines_per_stage[i];
            }
            return rho;
        }

        /// <summary>
        /// Service variability of the job mix: second moment Σ(λ_j/λ)·t_j²·(θ_j+1), divided by the
        /// squared mean, minus one. Example: two jobs with equal flow, times 1 and 3 and θ 0 give
        /// (0.5 + 4.5)/4 − 1 = 0.25, variability that comes only from mixing the jobs.
        /// </summary>
        public void ComputeAggregatedVarServiceTime()
        {
            aggregated_theta_pt = new double[n_stages];
            if (aggregated_lambda == null) { ComputeAggregatedLambda(); }
            if (aggregated_pt == null) { ComputeAggregatedServiceTime(); }
            for (int i = 0; i < n_stages; i++)
            {
                // Both a stage without flow and a zero mean time would divide by zero in the
                // formula, so such stages get 0.
                if (aggregated_lambda[i] == 0 || aggregated_pt[i] == 0)
                {
                    aggregated_theta_pt[i] = 0;
                }
                else
                {
                    for (int j = 0; j < n_jobs; j++)
                    {
                        aggregated_theta_pt[i] += pt[j, i] * pt[j, i] * (theta_pt[j, i] + 1) * lambda[j, i] / aggregated_lambda[i];
                    }
                    aggregated_theta_pt[i] = aggregated_theta_pt[i] / (aggregated_pt[i] * aggregated_pt[i]) - 1;
                }
            }
        }

        /// <summary>
        /// External input per stage summed over jobs; it needs no other result and is rebuilt on
        /// every call.
        /// </summary>
        public void ComputeAggregatedGamma() 
        {
            aggregated_gamma = new double[n_stages];
            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_jobs; j++)
                {
                    aggregated_gamma[i] += gamma[j, i];
                }
            }
        }

        /// <summary>
        /// Gamma-weighted average of the jobs' theta_gamma per stage; e.g. inputs 1 and 3 with θ 1
        /// and 0 give 0.25.
        /// </summary>
        public void ComputeAggregatedVarGamma()
        {
            aggregated_theta_gamma = new double[n_stages];
            if (aggregated_gamma == null) { ComputeAggregatedGamma(); }
            for (int i = 0; i < n_stages; i++)
            {
                if (aggregated_gamma[i] != 0)
                {
                    for (int j = 0; j < n_jobs; j++)
                    {
                        aggregated_theta_gamma[i] += theta_gamma[j, i] * gamma[j, i] / aggregated_gamma[i];
                    }
                }
                else
                {
                    aggregated_theta_gamma[i] = 0;
                }
            }
        }

        /// <summary>
        /// Arrival variability for all stages as one linear system, since a stage's arrivals depend
        /// on the departures of its feeders. For stage i and feeder k the weight is λ_k·p_ki/λ_i
        /// and the feeder adds p_ki·θd_k + 1 − p_ki, with θd_k as in
        /// ComputeAggregatedVarDepartures. The part of θd_k proportional to θa_k goes into VarMat,
        /// the rest to the right side, and ComputeCoefficents leaves the solution in
        /// aggregated_theta_lambda.
        /// </summary>
        public void ComputeVarLambda()
        {
            aggregated_theta_lambda = new double[n_stages];
            double[,] VarMat = new double[n_stages, n_stages];

            if (aggregated_lambda == null) { ComputeAggregatedLambda(); }
            if (aggregated_theta_pt == null) { ComputeAggregatedVarServiceTime(); }
            if (aggregated_rho == null) { ComputeAggregatedRho(); }
            if (aggregated_gamma == null) { ComputeAggregatedGamma(); }
            if (aggregated_theta_gamma == null) { ComputeAggregatedVarGamma(); }
            if (aggregated_p == null) { ComputeAggregatedP(); }
            for (int i= 0; i < n_stages; i++)
            {
                // A stage without flow keeps an identity row with a zero right side, and its
                // aggregated_p row is zero, so it solves to 0 and feeds nothing to other stages.
                if (aggregated_lambda[i] == 0)
                {
                    aggregated_theta_lambda[i] = 0;
                }
                else
                {
                    // External share: the input variability weighted by the fraction of this
                    // stage's arrivals that come from outside.
                    aggregated_theta_lambda[i] = aggregated_theta_gamma[i] * aggregated_gamma[i] / aggregated_lambda[i];
                }

                for (int k = 0; k < n_stages; k++)
                {
                    if (aggregated_lambda[i] != 0)
                    {
                        // Constant part of feeder k's term: 1 + p_ki·(ρ_k²·(θe_k + √c_k − 1)/√c_k
                        // − 1), times λ_k·p_ki/λ_i.
                        double num = ((1 + aggregated_p[k, i] * ((aggregated_rho[k] * aggregated_rho[k] *
                            (aggregated_theta_pt[k] + Math.Sqrt(machines_per_stage[k]) - 1) /
                         Math.Sqrt(machines_per_stage[k])) - 1)) * aggregated_lambda[k] /
                           aggregated_lambda[i] * aggregated_p[k, i]);

                        aggregated_theta_lambda[i] += num;
                        // Coefficient of θa_k, p_ki·(1 − ρ_k²) with the same scaling, moved to the
                        // left side; with the identity added below, row i reads θa_i − Σ coef·θa_k
                        // = constant.
                        VarMat[i, k] -= aggregated_p[k, i] * (1 - aggregated_rho[k] * aggregated_rho[k]) * aggregated_lambda[k] / aggregated_lambda[i] * aggregated_p[k, i];
                    }
                    if (i == k)
                    {
                        VarMat[i, k] += 1;
                    }
                }
            }
            ComputeCoefficents(VarMat, aggregated_theta_lambda);
        }

        /// <summary>
        /// Single-class routing: aggregated_p[j,i] is the flow-weighted average of the jobs'
        /// probabilities from j to i; e.g. jobs with λ 1 and 3 at j that go to i with 1 and 0 give
        /// 0.25. lambda is read directly, and ComputeAggregatedLambda fills it when it runs.
        /// </summary>
        public void ComputeAggregatedP()
        {
            aggregated_p = new double[n_stages, n_stages];

            if (aggregated_lambda == null) { ComputeAggregatedLambda(); }
            for (int i = 0; i < n_stages; i ++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    // A stage without flow routes nowhere, so its row stays zero.
                    if (aggregated_lambda[j] == 0)
                    {
                        aggregated_p[j, i] = 0;
                    }
                    else
                    {
                        for (int k = 0; k < n_jobs; k++)
                        {
                            aggregated_p[j, i] += (routing_info[k, j, i] * lambda[k, j] / aggregated_lambda[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same expanded network as GetInstanciaJobshopTransportation from
        /// caller-supplied aggregated arrays, runs the full analysis on it, prints its routing
        /// matrix and aggregated state, and returns the arrival variability of all n_stages²
        /// stages, the first n_stages being the original ones. Transportation times come from this
        /// instance's fields, not from the parameters, and no stage or job names are set.
        /// </summary>
        public double[] ComputeVarLambdaTransportation(
            double[] aggr_gamma, 
            double[] aggr_theta_gamma, 
            double[] aggr_pt,
            double[] aggr_theta_pt,
            double[,] aggr_p)
        {
            // n + n(n−1) = n² stages: the originals plus one per ordered pair of distinct stages;
            // 3 stages give 3 + 6 = 9.
            int n_final_stages =  n_stages + (n_stages - 1) * n_stages;
            InstanciaJobshop jobshoptransporte = new InstanciaJobshop();
            jobshoptransporte.n_jobs = 1;
            jobshoptransporte.n_stages = n_final_stages;

            jobshoptransporte.gamma = new double[1, n_final_stages];
            jobshoptransporte.theta_gamma = new double[1, n_final_stages];
            jobshoptransporte.pt = new double[1, n_final_stages];
            jobshoptransporte.theta_pt = new double[1, n_final_stages];

            jobshoptransporte.machines_per_stage = new List<int>();


            for (int i = 0; i < n_stages; i++)
            {
                jobshoptransporte.machines_per_stage.Add(this.machines_per_stage[i]);
                jobshoptransporte.gamma[0, i] = aggr_gamma[i];
                jobshoptransporte.theta_gamma[0, i] = aggr_theta_gamma[i];
                jobshoptransporte.pt[0, i] = aggr_pt[i];
                jobshoptransporte.theta_pt[0, i] = aggr_theta_pt[i];
            }

            // Transport stages have one server and no external input, so work reaches them only
            // through routing.
            for (int i = n_stages; i < n_final_stages; i++)
            {
                jobshoptransporte.machines_per_stage.Add(1);
                jobshoptransporte.gamma[0, i] = 0;
                jobshoptransporte.theta_gamma[0, i] = 0;
            }

            int a = n_stages;  //contador para los tiempos de transporte

            // Transport stages are numbered in row-major order of (from, to) pairs, skipping from
            // = to; for 3 stages, 0→1, 0→2, 1→0, 1→2, 2→0, 2→1 get indices 3 to 8. The routing
            // loops below walk the pairs in the same order, which keeps the indices consistent.
            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    if (j != i)
                    {
                        jobshoptransporte.pt[0, a] = this.transportation_time[i, j];
                        jobshoptransporte.theta_pt[0, a] = this.theta_transportation_time[i, j];
                        a++;
                    }
                }
            }

            jobshoptransporte.routing_info = new double[1, n_final_stages, n_final_stages];

            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    // la probabilidad será 0 entre los transportes nuevos y los transportes nuevos y los trabajos
                    jobshoptransporte.routing_info[0, i, j] = 0;
                }
                // Restarting a for each origin i puts i's probability of going to k in the column
                // of transport stage i→k, and zeros in the columns of other origins; aggr_p[i,i]
                // has no transport stage and is not carried over.
                a = n_stages; //contador para los stages de transporte (columnas)

                // recorremos pues la matriz stage a stage, en el orden que viene en aggr_p
                for (int j = 0; j < n_stages; j++)
                {
                    for (int k = 0; k < n_stages; k++)
                    {
                        if (j != k)
                        {
                            if (i == j)
                            {
                                jobshoptransporte.routing_info[0, i, a] = aggr_p[j, k];
                            }
                            else
                            {
                                jobshoptransporte.routing_info[0, i, a] = 0;
                            }
                            a++;
                        }
                    }
                }
            } //al finalizar este for hemos terminado de hacerla aggr_p al inicio de la matriz de probabilidades de cada producto

            // Each transport stage i→j sends all its output to stage j.
            a = n_stages;
            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    if (i != j) // no deja probabilidad en la misma estacion de transporte (para el caso de transp limitado)
                    {
                        jobshoptransporte.routing_info[0, a, j] = 1;
                        a++;
                    }
                }
            }
            // la probabilidad de las 6 estaciones de transporte a la estacion 0 ENTRADA la ponemos a cero, para que la entrada
            // no se recicle; dicha entrada hara un circuito cerrado con los trabajos
            for (int i = n_stages; i < n_final_stages; i++)
            {
                for (int j = n_stages; j < n_final_stages; j++)
                {
                    jobshoptransporte.routing_info[0, i, j] = 0;
                }
            }
            // Writes the expanded routing matrix to the console, one row per stage, before
            // solving.
            for (int i = 0; i < n_final_stages ; i++)
            {
                for(int j = 0; j < n_final_stages; j++)
                {
                    Console.Write(jobshoptransporte.routing_info[0, i, j] + " ");
                }
                Console.Write("\n");
            }

            // ComputeAggregatedRho also pulls in the service-time means, and ComputeVarLambda
            // pulls in the service variability and aggregated_p of the expanded instance.
            jobshoptransporte.ComputeLambda();
            jobshoptransporte.ComputeAggregatedGamma();

            jobshoptransporte.ComputeAggregatedVarGamma();
            jobshoptransporte.ComputeAggregatedRho();
            
            jobshoptransporte.ComputeVarLambda();
            
            // The later calls read but do not rebuild this array, so the returned reference keeps
            // the solved values.
            var a_theta_lambda =  jobshoptransporte.aggregated_theta_lambda;


            jobshoptransporte.ComputeAggregatedVarDepartures();
            jobshoptransporte.ComputeCT();
            jobshoptransporte.ComputeWIP();
            jobshoptransporte.PrintAggregatedState();

            return a_theta_lambda;
        }

        /// <summary>
        /// Index of the stage with the highest utilization; on ties Array.IndexOf returns the
        /// first. aggregated_rho must already be computed.
        /// </summary>
        public int ComputeBottleneck() 
        {
            int k = Array.IndexOf(aggregated_rho, aggregated_rho.Max());
            return k;
        }

        /// <summary>
        /// Total external input rate at which the bottleneck reaches full utilization:
        /// c_k·Σγ/(λ_k·t_k) equals Σγ/ρ_k, so input 1 with ρ_k 0.8 gives 1.25. aggregated_rho,
        /// aggregated_gamma, aggregated_lambda and aggregated_pt must already be set, as none is
        /// computed here.
        /// </summary>
        public double ComputeCapacity() 
        {
            int k = ComputeBottleneck();
            double capacity = (machines_per_stage[k] * aggregated_gamma.Sum() /
                    (aggregated_lambda[k] * aggregated_pt[k]));
            return capacity;
        }


        /// <summary>
        /// Returns a new single-job instance of n_stages² stages for the analysis with
        /// transportation. Original stages carry this instance's aggregated input, service times
        /// and variabilities, and each ordered pair i≠j becomes a one-machine stage 'i-&gt;j' whose
        /// processing time is the transportation time. Jobs leaving i for k pass through stage i→k,
        /// which forwards them to k. Only the preset utilizations of the unlimited case are filled
        /// in; callers run the Compute methods on the result.
        /// </summary>
        public InstanciaJobshop GetInstanciaJobshopTransportation()
        {
            int n_final_stages = n_stages + (n_stages - 1) * n_stages;

            // Each aggregated input copied below is computed here only if its field is still null.
            if (aggregated_p == null) { ComputeAggregatedP(); }
            if (aggregated_pt == null) { ComputeAggregatedServiceTime(); }
            if (aggregated_theta_pt == null) { ComputeAggregatedVarServiceTime(); }
            if (aggregated_theta_gamma == null) { ComputeAggregatedVarGamma(); }
            if (aggregated_gamma == null) { ComputeAggregatedGamma(); }
            InstanciaJobshop jobshoptransporte = new InstanciaJobshop();

            // instancia para calcular theta_lambda (thetas, probabilidades y pprobabilidades dimensionadas aggregated_pt aggregated_gamma y aggregated_theta_gamma)
            // creamos los datos (job solo uno, stages los normales mas uno por cada transporte (6), matriz de probabilidad con una serie

            jobshoptransporte.n_jobs = 1;
            // One job needs one name so the per-job print methods can index name_job.
            jobshoptransporte.name_job = new List<string> { "0" };
            jobshoptransporte.n_stages = n_final_stages;  // numero de estaciones incluyendo las de transporte y la anónima de entrada

            jobshoptransporte.gamma = new double[1, n_final_stages];
            jobshoptransporte.theta_gamma = new double[1, n_final_stages];
            jobshoptransporte.pt = new double[1, n_final_stages];
            jobshoptransporte.theta_pt = new double[1, n_final_stages];

            jobshoptransporte.machines_per_stage = new List<int>();

            jobshoptransporte.name_stage = new List<string>();

            for (int i = 0; i < n_stages; i++)
            {
                jobshoptransporte.machines_per_stage.Add(this.machines_per_stage[i]);
                jobshoptransporte.name_stage.Add(name_stage[i]);
                jobshoptransporte.gamma[0, i] = aggregated_gamma[i];
                jobshoptransporte.theta_gamma[0, i] = aggregated_theta_gamma[i];
                jobshoptransporte.pt[0, i] = aggregated_pt[i];
                jobshoptransporte.theta_pt[0, i] = aggregated_theta_pt[i];
            }

            for (int i = n_stages; i < n_final_stages; i++)
            {
                jobshoptransporte.machines_per_stage.Add(1);
                jobshoptransporte.gamma[0, i] = 0;
                jobshoptransporte.theta_gamma[0, i] = 0;
            }

            int a = n_stages;  //contador para los tiempos de transporte

            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    if (j != i)
                    {
                        jobshoptransporte.pt[0, a] = this.transportation_time[i, j];
                        jobshoptransporte.theta_pt[0, a] = this.theta_transportation_time[i, j];
                        // Transport stages are named after their route, e.g. 'A->B', in the same
                        // pair order as their indices.
                        jobshoptransporte.name_stage.Add(name_stage[i] + "->" + name_stage[j]);
                        a++;
                    }
                }
            }

            // this are the extra aggregated lambdas needed in the bottlenekc analisys
            if (unlimited_transportation_capacity)
            {
                // Utilization is preset: originals copy this instance's ρ and transport stages get
                // 0, so ComputeQT gives them zero queue time (0 raised to a positive power), and
                // the expanded ComputeAggregatedRho keeps these values since it skips a non-null
                // array.
                if (aggregated_rho == null) { ComputeAggregatedRho(); }
                jobshoptransporte.aggregated_rho = new double[n_final_stages];
                for (int i = 0; i < n_stages; i++)
                {
                    jobshoptransporte.aggregated_rho[i] = aggregated_rho[i];
                }
                for (int i = n_stages; i < n_final_stages; i++)
                {
                    jobshoptransporte.aggregated_rho[i] = 0;
                }
            }

            jobshoptransporte.routing_info = new double[1, n_final_stages, n_final_stages];

            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    // la probabilidad será 0 entre los transportes nuevos y los transportes nuevos y los trabajos
                    jobshoptransporte.routing_info[0, i, j] = 0;
                }
                // Same column layout as above: origin i's probability of going to k lands in the
                // column of transport stage i→k.
                a = n_stages; //contador para los stages de transporte (columnas)

                // recorremos pues la matriz stage a stage, en el orden que viene en aggr_p
                for (int j = 0; j < n_stages; j++)
                {
                    for (int k = 0; k < n_stages; k++)
                    {
                        if (j!=k)
                        {
                            if (i == j)
                            {
                                jobshoptransporte.routing_info[0,i,a] = aggregated_p[j, k];
                            }
                            else
                            {
                                jobshoptransporte.routing_info[0,i,a] = 0;
                            }
                            a++;
                        }
                    }
                }
            } //al finalizar este for hemos terminado de hacerla aggr_p al inicio de la matriz de probabilidades de cada producto

            a = n_stages;
            for (int i = 0; i < n_stages; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    if (i != j) // no deja probabilidad en la misma estacion de transporte
                    {
                        // Transport stage i→j forwards everything to j, so its row sums to 1.
                        jobshoptransporte.routing_info[0, a, j] = 1;
                        a++;
                    }
                }
            }
            // la probabilidad de las transportes a la estacion 0 ENTRADA la ponemos a cero
            for (int i = n_stages; i < n_final_stages; i++)
            {
                for (int j = n_stages; j < n_final_stages; j++)
                {
                    jobshoptransporte.routing_info[0, i, j] = 0;
                }
            }
            return jobshoptransporte;
        }

        /// <summary>
        /// Same linear system as the parameterless ComputeVarLambda, on caller-supplied arrays and
        /// without writing any field; the parameters theta_gamma and theta_pt hide the fields of
        /// the same names. Every aggr_lambda entry must be nonzero, since each row divides by it.
        /// </summary>
        public double[] ComputeVarLambda(
            double[] aggr_gamma, 
            double[] theta_gamma, 
            double[] theta_pt,
            double[] aggr_lambda,
            double[,] aggr_p,
            double[] rho)
        {
            double[] varl = new double[n_stages];
            double[,] VarMat = new double[n_stages, n_stages];

            for (int i = 0; i < n_stages; i++)
            {
                varl[i] = theta_gamma[i] * aggr_gamma[i] / aggr_lambda[i];
                for (int k = 0; k < n_stages; k++)
                {
                    double num = (1 + aggr_p[k, i] * ((rho[k] * rho[k] *
                                (theta_pt[k] + System.Math.Sqrt(machines_per_stage[k]) - 1) /
                              System.Math.Sqrt(machines_per_stage[k])) - 1)) * aggr_lambda[k] /
                                aggr_lambda[i] * aggr_p[k, i];
                    varl[i] += num;
                    VarMat[i, k] -= aggr_p[k, i] * (1 - rho[k] * rho[k]) * aggr_lambda[k] / aggr_lambda[i] * aggr_p[k, i];
                    if (i == k)
                    {
                        VarMat[i, k] += 1;
                    }
                }
            }
            ComputeCoefficents(VarMat, varl);

            return varl;
        }

        /// <summary>
        /// Queue time per stage from a multi-server approximation: (θa + θe)/2 · t_e · ρ^(√(2c+2) −
        /// 1) / (c·(1 − ρ)). Example: c 1, ρ 0.8, t_e 1, θa = θe = 1 gives 1·1·0.8/0.2 = 4. For ρ ≥
        /// 1 the denominator is zero or negative, and PrintAggregatedState flags such stages as
        /// unstable.
        /// </summary>
        public void ComputeQT()
        {
            qt = new double[n_stages];

            if (aggregated_theta_pt == null) { ComputeAggregatedVarServiceTime(); }
            if (aggregated_theta_lambda == null) { ComputeVarLambda(); }
            if (aggregated_pt == null) { ComputeAggregatedServiceTime(); }
            if (aggregated_rho == null) { ComputeAggregatedRho(); }

            for (int i = 0; i < n_stages; i++)
            {
                qt[i] = (aggregated_theta_pt[i] + aggregated_theta_lambda[i]) / 2 * aggregated_pt[i] *
                    Math.Pow(aggregated_rho[i], Math.Sqrt(2 * machines_per_stage[i] + 2) - 1) /
                    (machines_per_stage[i] * (1 - aggregated_rho[i]));
            }
        }

        /// <summary>
        /// Cycle time per stage as queue time plus mean service time; queue time is computed first
        /// if missing.
        /// </summary>
        public void ComputeCT() 
        {
            ct = new double[n_stages];
            if (aggregated_pt == null) { ComputeAggregatedServiceTime(); }
            if (qt == null) { ComputeQT(); }

            for (int i = 0; i < n_stages; i++)
            {
                ct[i] = qt[i] + aggregated_pt[i];
            }
        }

        /// <summary>
        /// Work in process per stage by Little's law, w = ct·λ; ct 5 at λ 2 gives 10.
        /// </summary>
        public void ComputeWIP()
        {
            w = new double[n_stages];
            if (ct == null) { ComputeCT(); }
            if (aggregated_lambda == null) { ComputeAggregatedLambda(); }
            for (int i = 0; i < n_stages; i++)
            {
                w[i] = ct[i] * aggregated_lambda[i];
            }            
        }

        /// <summary>
        /// Departure variability per stage: ρ²·(θe + √c − 1)/√c + (1 − ρ²)·θa, so a busy stage
        /// passes on its service variability and a lightly loaded one its arrival variability.
        /// Example: c 1, ρ 0.5, θe 2, θa 1 gives 0.25·2 + 0.75·1 = 1.25.
        /// </summary>
        public void ComputeAggregatedVarDepartures()
        {
            aggregated_theta_departures = new double[n_stages];
            if (aggregated_rho == null) { ComputeAggregatedRho(); }
            if (aggregated_theta_pt == null) { ComputeAggregatedVarServiceTime(); }
            if (aggregated_theta_lambda == null) { ComputeVarLambda(); }
            for (int i = 0; i < n_stages; i++)
            {
                aggregated_theta_departures[i] = Math.Pow(aggregated_rho[i], 2) *
                    (aggregated_theta_pt[i] + Math.Sqrt(machines_per_stage[i]) - 1) /
                   Math.Sqrt(machines_per_stage[i]) + (1 - Math.Pow(aggregated_rho[i], 2)) *
                   aggregated_theta_lambda[i];
            }
        }

        /// <summary>
        /// Turns a per-stage value into a per-job total for the whole process: λ_i/Σγ is the mean
        /// number of visits to stage i per entering job, so the result is Σ visits·value. Example:
        /// λ [2,2], Σγ 1 and ct [3,1] give 8. aggregated_gamma and aggregated_lambda must be set
        /// and the total input nonzero.
        /// </summary>
        public double ComputeProcessVariable(double[] variable)
        {
            double result = 0;
            double total_gamma_in = 0;
            for (int i = 0; i < n_stages; i++)
            {
                total_gamma_in += aggregated_gamma[i];
            }
            for (int i = 0; i < n_stages; i++)
            {
                result += aggregated_lambda[i] * variable[i] / total_gamma_in;
            }
            return result;
        }

        /// <summary>
        /// Same visit weighting per job, using that job's lambda and its own external input as the
        /// divisor; the per-stage values are the aggregated ones shared by all jobs, and each job's
        /// input must be nonzero.
        /// </summary>
        public double[] ComputeProcessVariableJobByJob(double[] variable)
        {
            double[] result = new double[n_jobs];
            for (int j = 0; j < n_jobs; j++)
            {
                double total_gamma_in = 0;
                for (int i = 0; i < n_stages; i++)
                {
                    total_gamma_in += gamma[j, i];
                }
                for (int i = 0; i < n_stages; i++)
                {
                    result[j] += lambda[j, i] * variable[i] / total_gamma_in;
                }
            }
            return result;
        }

        /// <summary>
        /// Prints aggregated_p with origins as rows and destinations as columns, to three decimals;
        /// if it has not been computed, an error line is printed instead.
        /// </summary>
        public void PrintAggregatedProbabilityMatrix()
        {
            if (aggregated_p != null)
            {
                Console.Write("\nAGGREGATED PROBABILITY MATRIX:\n");
                Console.Write("\t");
                for (int i = 0; i < n_stages; i++)
                {
                    Console.Write("{0:8}\t", name_stage[i]);
                }
                Console.Write("\n");
                for (int i = 0; i < n_stages; i++)
                {
                    Console.Write("{0:8}\t", name_stage[i]);
                    for (int k = 0; k < n_stages; k++)
                    {
                        Console.Write(aggregated_p[i, k].ToString("0.000") + "     ");
                    }
                    Console.Write("\n");
                }
            }
            else
            {
                Console.WriteLine("Some data is not right. It cannot be printed" +
                    "-----------------------------------------------------------------------------------------------------");
            }
        }

        /// <summary>
        /// Prints job j's routing matrix with origins as rows; j must lie in 0..n_jobs−1.
        /// </summary>
        public void PrintRoutingInfo(int j)
        {
            if (routing_info != null)
            {
                Console.Write("\n PROBABILITY MATRIX FOR JOB " + name_job[j] + ":\n");
                Console.Write("\t");
                for (int i = 0; i < n_stages; i++)
                {
                    Console.Write("{0:8}\t", name_stage[i]);
                }
                Console.Write("\n");
                for (int i = 0; i < n_stages; i++)
                {
                    Console.Write("{0:8}\t", name_stage[i]);
                    for (int k = 0; k < n_stages; k++)
                    {
                        Console.Write(routing_info[j, i, k].ToString("0.0000") + "     ");
                    }
                    Console.Write("\n");
                }
            }
            else
            {
                Console.WriteLine("Some data is not right. It cannot be printed" +
                    "-----------------------------------------------------------------------------------------------------");
            }
        }

        /// <summary>
        /// Prints λ_i·p_ij, the rate of flow from stage i to stage j. Only aggregated_p is tested;
        /// ComputeAggregatedP sets aggregated_lambda before filling it.
        /// </summary>
        public void PrintFlowIntensityMatrix()
        {
            if (aggregated_p != null)
            {
                Console.Write("\nFLOW INTENSITY MATRIX:\n");
                Console.Write("\t");
                for (int i = 0; i < n_stages; i++)
                {
                    Console.Write("{0:8}\t", name_stage[i]);
                }
                Console.Write("\n");
                for (int i = 0; i < n_stages; i++)
                {
                    Console.Write("{0:8}\t", name_stage[i]);
                    for (int j = 0; j < n_stages; j++)
                    {
                        Console.Write((aggregated_lambda[i] * aggregated_p[i, j]).ToString("0.000") + "     ");
                    }
                    Console.Write("\n");
                }
            }
            else
            {
                Console.WriteLine("Some data is not right. It cannot be printed" +
                    "-----------------------------------------------------------------------------------------------------");
            }
        }

        /// <summary>
        /// Process-level summary; qt, ct, w and aggregated_pt must all be computed, as none is
        /// checked. Times go through ComputeProcessVariable while WIP is the plain sum over stages;
        /// x-factor is cycle time over processing time, e.g. 8 over 2 gives 4.
        /// </summary>
        public void PrintProcessVariables()
        {
            Console.WriteLine("Results at process level:");
            Console.WriteLine("qt = {0:N4}", ComputeProcessVariable(qt));
            Console.WriteLine("ct = {0:N4}", ComputeProcessVariable(ct));
            Console.WriteLine("wip = {0:N4}", w.Sum());
            Console.WriteLine("t_0 = {0:N4}", ComputeProcessVariable(aggregated_pt));
            Console.WriteLine("x-factor = {0:N4}", ComputeProcessVariable(ct) / ComputeProcessVariable(aggregated_pt));
        }

        /// <summary>
        /// One row per job with its total external input, its visit-weighted qt, ct and t_0, and
        /// its WIP by Little's law as ct times input; the final row repeats the process-level
        /// values, with WIP as the sum of w.
        /// </summary>
        public void PrintProcessVariablesJobByJob() 
        {
            Console.WriteLine("RESULTS AGGREGATED FOR ALL WORKSTATIONS PER JOB TYPE:");
            Console.WriteLine("Job         Input rate        qt        ct       wip       t_0  x-factor");
            Console.WriteLine("------------------------------------------------------------------------");
            double[] qt_j = ComputeProcessVariableJobByJob(qt);
            double[] ct_j = ComputeProcessVariableJobByJob(ct);
            double[] t0_j = ComputeProcessVariableJobByJob(aggregated_pt);
            // Accumulates each job's input for the ALL JOBS row.
            double total_gamma_in = 0;

            for (int j = 0; j < n_jobs; j++)
            {
                double total_gamma_in_job = 0;
                for (int i = 0; i < n_stages; i++)
                {
                    total_gamma_in_job += gamma[j, i];
                }
                total_gamma_in += total_gamma_in_job;
                Console.WriteLine(" {0,-11} {1,9:0.0000} {2,9:0.0000} {3,9:0.0000} {4,9:0.0000} {5,9:0.0000} {6,9:0.0000} ",
                    name_job[j], total_gamma_in_job, qt_j[j], ct_j[j], ct_j[j] * total_gamma_in_job, t0_j[j], ct_j[j] / t0_j[j]);
            }
            Console.WriteLine(" {0,-11} {1,9:0.0000} {2,9:0.0000} {3,9:0.0000} {4,9:0.0000} {5,9:0.0000} {6,9:0.0000} ",
                "ALL JOBS", 
                total_gamma_in, 
                ComputeProcessVariable(qt), 
                ComputeProcessVariable(ct), 
                w.Sum(), 
                ComputeProcessVariable(aggregated_pt), 
                ComputeProcessVariable(ct) / ComputeProcessVariable(aggregated_pt));
            Console.WriteLine("------------------------------------------------------------------------");
        }


        /// <summary>
        /// Prints one row per stage with all aggregated results, or a single error line if any
        /// needed array is missing. alpha is λ_i/Σγ, the visits per entering job. Stages with ρ ≥ 1
        /// are printed only up to ρ and flagged unstable, and the closing row then shows just t_0
        /// with an unstable-system mark; otherwise it shows process t_0, qt, ct, WIP and x-factor.
        /// </summary>
        public void PrintAggregatedState()
        {
            bool has_unstable_workstations = false;
            if (n_stages != 0 && name_stage != null && aggregated_pt != null && aggregated_theta_pt != null &&
            aggregated_lambda != null && aggregated_theta_lambda != null && aggregated_theta_departures != null
            && aggregated_rho != null && qt != null && ct != null && w != null)
            {
                Console.WriteLine("RESULTS AGGREGATED FOR ALL JOBS PER WORKSTATION:");
                Console.WriteLine(" Workstation  c       t_s   theta_s    lambda     alpha   theta_a   theta_d       rho        qt        ct       wip  x-factor");
                Console.WriteLine("-----------------------------------------------------------------------------------------------------------------------------");
                for (int i = 0; i < n_stages; i++)
                {
                    // ρ < 1 is the stability test; queue time and the columns derived from it are
                    // printed only then.
                    if (aggregated_rho[i] < 1)
                    {
                        Console.WriteLine(" {0,-11} {1,2:0} {2,9:0.0000} {3,9:0.0000} {4,9:0.0000} {5,9:0.0000} {6,9:0.0000} {7,9:0.0000} {8,9:0.0000} {9,9:0.0000} {10,9:0.0000} {11,9:0.0000} {12,9:0.0000}",
                            name_stage[i], machines_per_stage[i], aggregated_pt[i], aggregated_theta_pt[i],
                            aggregated_lambda[i], aggregated_lambda[i] / aggregated_gamma.Sum(), aggregated_theta_lambda[i],
                            aggregated_theta_departures[i], aggregated_rho[i], qt[i], ct[i], w[i], ct[i] / aggregated_pt[i]);
                    }
                    else
                    {
                        has_unstable_workstations = true;
                        Console.WriteLine(" {0,-11} {1,2:0} {2,9:0.0000} {3,9:0.0000} {4,9:0.0000} {5,9:0.0000} {6,9:0.0000} {7,9:0.0000} {8,9:0.0000}" +
                            "    ***unstable wks.(infinite values)***",
                            name_stage[i], machines_per_stage[i], aggregated_pt[i], aggregated_theta_pt[i],
                            aggregated_lambda[i], aggregated_lambda[i] / aggregated_gamma.Sum(), aggregated_theta_lambda[i],
                            aggregated_theta_departures[i], aggregated_rho[i], "infinite","infinite","infinite","infinite");
                    }
                }
                if (has_unstable_workstations)
                {
                    Console.WriteLine(" {0,-11}    {1,9:0.0000}" +
                                                   "                                                                " +
                                                   "**********unstable system**********",
                        "ALL STAGES", ComputeProcessVariable(aggregated_pt), ComputeProcessVariable(qt),
                    ComputeProcessVariable(ct), w.Sum(), ComputeProcessVariable(ct) / ComputeProcessVariable(aggregated_pt));
                }
                else
                {
                    Console.WriteLine(" {0,-11}    {1,9:0.0000}" +
                        "                                                             {2,9:0.0000} {3,9:0.0000} {4,9:0.0000} {5,9:0.0000}", 
                        "ALL STAGES", ComputeProcessVariable(aggregated_pt), ComputeProcessVariable(qt),
                   ComputeProcessVariable(ct), w.Sum(), ComputeProcessVariable(ct) / ComputeProcessVariable(aggregated_pt));
                }
                Console.WriteLine("-----------------------------------------------------------------------------------------------------------------------------");
            }
            else
            {
                Console.WriteLine("Some data is not right. It cannot be printed" +
                    "-----------------------------------------------------------------------------------------------------");
            }
        }

        /// <summary>
        /// Lists each job's processing data and flow at every stage; lambda must be computed first.
        /// </summary>
        public void PrintDissaggregatedFlows()
        {
            Console.WriteLine(" FLOWS AND VARIABLES DISSAGREGATED PER JOB AND WORKSTATION:");
            Console.WriteLine(" Job        Workstation      t_s   theta_s    lambda");
            Console.WriteLine(" " + "---------------------------------------------------");
            for (int i = 0; i < n_jobs; i++)
            {
                for (int j = 0; j < n_stages; j++)
                {
                    Console.WriteLine(" {0,-10} {1,-10} {2,9:0.0000} {3,9:0.0000} {4,9:0.0000}",
                        name_job[i], name_stage[j], pt[i, j], theta_pt[i, j], lambda[i, j]);
                }
            }
            Console.WriteLine(" " + "---------------------------------------------------");
        }
    }

}
