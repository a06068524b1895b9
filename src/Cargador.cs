/*
 * Reads a text file of "[TAG=value]" lines once, then answers typed lookups against those lines.
 * Every Carga method takes the first line containing "[" + tag + "=", strips every ']' character,
 * keeps the text between the first and any second '=', and parses it as a flag, a number, a
 * comma-separated list, or ';'-separated rows of comma-separated values. A missing tag is reported
 * on the console rather than thrown, and each method signals it through its return value (false,
 * -1, 0, an empty list or null). Exceptions from int.Parse or Double.Parse are not caught here and
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace ShopAnalyzer
{
    class Cargador
    {
        private string nombre_archivo;
        /// <summary>
        /// Holds the file's lines as they were when the constructor ran; every lookup searches this
        /// array, so later edits to the file are not seen.
        /// </summary>
        public string[] lineas;

        public Cargador(string _nombre_archivo)
        {
            nombre_archivo = _nombre_archivo;
            // ReadAllLines reads the whole file up front, so a missing or unreadable file throws
            // during construction, before any lookup.
            lineas = File.ReadAllLines(nombre_archivo);
        }

        public bool CargaBinario(string etiqueta)
        {
            bool retorno = false;

            // Array.Find returns the first matching line, so if a tag appears twice the earlier
            // line wins; including '[' and '=' in the pattern stops a tag such as "N" from
            // matching "[NMAX=".
            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                retorno = false;
            }
            else
            {
                // Removing all ']' before splitting on '=' turns "[FLAG=YES]" into "[FLAG" and
                // "YES", so element 1 is the bare value.
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');

                // Only the exact, case-sensitive text YES gives true; "yes", "NO" or any other
                // value give false.
                if (linea2[1].Equals("YES"))
                {
                    retorno = true;
                }
                else
                {
                    retorno = false;
                }
            }

            return retorno;
        }

        public int CargaEscalarInt(string etiqueta)
        {
            int retorno = 0;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                // A missing tag is reported to the caller as -1.
                retorno = -1;
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                // int.Parse throws on non-integer text, for example "[N=3.5]" or an empty value.
                retorno = int.Parse(linea2[1]);
            }

            return retorno;
        }

        public double CargaEscalarDouble(string etiqueta)
        {
            // Stays 0 when the tag is missing, so 0 is what the caller receives in that case.
            double retorno = 0;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                // The invariant culture reads '.' as the decimal point, so "[RATE=0.25]" gives
                // 0.25 whatever the machine's culture.
                retorno = Double.Parse(linea2[1], CultureInfo.InvariantCulture);
            }

            return retorno;
        }

        public List<int> CargaListaInt(string etiqueta)
        {
            // Returned empty, not null, when the tag is missing.
            List<int> retorno = new List<int>();
            string[] lista;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                // "[IDS=1,2,3]" becomes "1,2,3" and then [1, 2, 3]; a trailing comma leaves an
                // empty piece that Int32.Parse rejects.
                lista = linea2[1].Split(',');

                foreach (string s in lista)
                {
                    retorno.Add(Int32.Parse(s));
                }
            }
            return retorno;
        }

        public List<string> CargaListaString(string etiqueta)
        {
            List<string> retorno = new List<string>();
            string[] lista;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                // A missing tag gives null here, while CargaListaInt gives an empty list.
                retorno = null;
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                lista = linea2[1].Split(',');

                foreach (string s in lista)
                {
                    // Items are kept as written, with any surrounding spaces.
                    retorno.Add(s);
                }
            }
            return retorno;
        }

        public List<double> CargaListaDouble(string etiqueta, bool tag_obligatorio)
        {
            // Stays null unless the tag is found, so a caller can test for null to treat the tag
            // as optional; tag_obligatorio only decides whether the message is printed.
            List<double> retorno = null;
            string[] lista;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                if (tag_obligatorio)
                {
                    Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                }
            }
            else
            {
                retorno = new List<double>();
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                lista = linea2[1].Split(',');

                foreach (string s in lista)
                {
                    retorno.Add(Double.Parse(s, CultureInfo.InvariantCulture));
                }
            }
            return retorno;
        }

        /// <summary>
        /// Parses rows separated by ';' and columns by ','; with rows 2 and cols 2, "[M=1,2;3,4]"
        /// gives {{1,2},{3,4}}. tag_row and tag_col are used only in the messages.
        /// </summary>
        public double[,] CargaMatrizDouble(string etiqueta, int rows, int cols, string tag_row, string tag_col)
        {
            string[] listaMatriz, listaFila;
            double[,] retorno = new double[rows, cols];

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                retorno = null;
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                listaMatriz = linea2[1].Split(';');

                // The row count must match exactly; "1,2;3,4;5,6" for rows 2 prints the message
                // and returns null.
                if (listaMatriz.Length != rows)
                {
                    Console.WriteLine("The " + etiqueta.Replace("[", "").Replace("=", "") + " has not been specified for all " + tag_row + ".");
                    retorno = null;
                }
                else
                {
                    for (int ifila = 0; ifila < rows; ifila++)
                    {
                        listaFila = listaMatriz[ifila].Split(',');
                        // A row with the wrong column count stops the loop and returns null,
                        // discarding rows already filled.
                        if (listaFila.Length != cols)
                        {
                            Console.WriteLine("The " + etiqueta.Replace("[", "").Replace("=", "") + " has not been specified for all " + tag_col + ".");
                            retorno = null;
                            break;
                        }
                        else
                        {
                            for (int icol = 0; icol < cols; icol++)
                            {
                                retorno[ifila, icol] = Double.Parse(listaFila[icol], CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            return retorno;
        }


        /// <summary>
        /// Each row may hold a different number of values; only the row count is checked, for
        /// example "1,2;3" with rows 2 gives [[1,2],[3]].
        /// </summary>
        public List<List<int>> CargaListaListaInt(string etiqueta, int rows, string tag_row)
        {
            List<List<int>> retorno = new List<List<int>>();
            string[] listaLista;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                retorno = null;
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                listaLista = linea2[1].Split(';');
                List<int> lista;

                // On a row-count mismatch the message is printed and the still-empty list is
                // returned, not null.
                if (listaLista.Length != rows)
                {
                    Console.WriteLine("The " + etiqueta.Replace("[", "").Replace("=", "") + " has not been specified for all " + tag_row + ".");
                }
                else
                {
                    foreach (string s in listaLista)
                    {
                        lista = new List<int>();
                        string[] lista2 = s.Split(',');

                        foreach (string s2 in lista2)
                        {
                            lista.Add(Int32.Parse(s2));
                        }
                        retorno.Add(lista);
                    }
                }
            }
            return retorno;
        }
        /// <summary>
        /// Same row format and checks as CargaListaListaInt, with each value read in the invariant
        /// culture.
        /// </summary>
        public List<List<double>> CargaListaListaDouble(string etiqueta, int rows, string tag_row)
        {
            List<List<double>> retorno = new List<List<double>>();
            string[] listaLista;

            string linea = Array.Find(lineas, s => s.Contains("[" + etiqueta + "="));
            if (linea == null)
            {
                Console.WriteLine("The tag " + etiqueta.Replace("[", "").Replace("=", "") + " has not been found in file " + nombre_archivo + ".");
                retorno = null;
            }
            else
            {
                linea = linea.Replace("]", "");
                String[] linea2 = linea.Split('=');
                listaLista = linea2[1].Split(';');
                List<double> lista;

                if (listaLista.Length != rows)
                {
                    Console.WriteLine("The " + etiqueta.Replace("[", "").Replace("=", "") + " has not been specified for all " + tag_row + ".");
                }
                else
                {
                    foreach (string s in listaLista)
                    {
                        lista = new List<double>();
                        string[] lista2 = s.Split(',');

                        foreach (string s2 in lista2)
                        {
                            lista.Add(Double.Parse(s2, CultureInfo.InvariantCulture));
                        }
                        retorno.Add(lista);
                    }
                }
            }
            return retorno;
        }
    }

}
