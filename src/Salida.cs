/*
 * Writes results as "[TAG=value]" lines, the layout Cargador reads, into one output file. The
 * constructor clears any existing file; each Escribe method then opens the file in append mode,
 * writes one line and closes it, so lines appear in call order and nothing stays open between
 * calls. Numbers use the invariant culture, with values separated by ',' and matrix rows by ';'.
 */
using System.Globalization;
using System.IO;

namespace ShopAnalyzer
{
    class Salida
    {
        private string nombre_archivo_salida;

        public Salida(string _nombre_archivo_salida)
        {
            nombre_archivo_salida = _nombre_archivo_salida;
            // Deleting first makes each run start from an empty file, since every write afterwards
            // only appends.
            if (File.Exists(nombre_archivo_salida)) File.Delete(nombre_archivo_salida);
        }

        public void EscribeDouble(string tag, double double_value)
        {
            using (StreamWriter file_out = new StreamWriter(nombre_archivo_salida, true))
            {
                // The invariant culture keeps '.' as the decimal separator, apart from the ','
                // list delimiter, whatever the machine's culture.
                file_out.WriteLine("[" + tag + "=" + double_value.ToString(CultureInfo.InvariantCulture) + "]");
            }
        }

        /// <summary>
        /// Writes all but the last element followed by ',' and then the last one with ']', so {1.5,
        /// 2} becomes "[X=1.5,2]"; the array needs at least one element.
        /// </summary>
        public void EscribeArrayDouble(string tag, double[] double_array)
        {
            using (StreamWriter file_out = new StreamWriter(nombre_archivo_salida, true))
            {
                file_out.Write("[" + tag + "=");
                for (int i = 0; i < double_array.Length - 1; i++)
                {
                    file_out.Write(double_array[i].ToString(CultureInfo.InvariantCulture) + ",");
                }
                file_out.WriteLine(double_array[double_array.Length-1].ToString(CultureInfo.InvariantCulture) + "]");
            }
        }

        /// <summary>
        /// Each element is divided by escala before writing, so {10, 20} with escala 10 becomes
        /// "[X=1,2]".
        /// </summary>
        public void EscribeArrayDoubleEscalado(string tag, double[] double_array, double escala)
        {
            using (StreamWriter file_out = new StreamWriter(nombre_archivo_salida, true))
            {
                file_out.Write("[" + tag + "=");
                for (int i = 0; i < double_array.Length - 1; i++)
                {
                    file_out.Write((double_array[i] / escala).ToString(CultureInfo.InvariantCulture) + ",");
                }
                file_out.WriteLine((double_array[double_array.Length - 1] / escala).ToString(CultureInfo.InvariantCulture) + "]");
            }
        }

        /// <summary>
        /// Writes element-wise quotients; the numerator's length drives the loop, so the
        /// denominator needs at least as many elements.
        /// </summary>
        public void EscribeArrayDoubleCociente(string tag, double[] double_array_numerador, double[] double_array_denominador)
        {
            using (StreamWriter file_out = new StreamWriter(nombre_archivo_salida, true))
            {
                file_out.Write("[" + tag + "=");
                for (int i = 0; i < double_array_numerador.Length - 1; i++)
                {
                    file_out.Write((double_array_numerador[i] / double_array_denominador[i]).ToString(CultureInfo.InvariantCulture) + ",");
                }
                file_out.WriteLine((double_array_numerador[double_array_numerador.Length-1] / double_array_denominador[double_array_numerador.Length - 1]).ToString(CultureInfo.InvariantCulture) + "]");
            }
        }

        /// <summary>
        /// For a 2x2 matrix {{a,b},{c,d}} the loop writes "a," "b;" "c," and the final line adds
        /// "d]", giving "[M=a,b;c,d]", which CargaMatrizDouble reads back.
        /// </summary>
        public void EscribeMatrizDouble(string tag, double[,] double_matriz, int n_filas, int n_cols)
        {
            using (StreamWriter file_out = new StreamWriter(nombre_archivo_salida, true))
            {
                file_out.Write("[" + tag + "=");
                for (int i = 0; i < n_filas; i++)
                {
                    for (int j = 0; j < n_cols-1; j++)
                    {
                        file_out.Write(double_matriz[i,j].ToString(CultureInfo.InvariantCulture) + ",");
                    }
                    // Every row's last value gets ';' except the final row's, which is written
                    // after the loop together with the closing ']'.
                    if (i != n_filas - 1) file_out.Write(double_matriz[i, n_cols-1].ToString(CultureInfo.InvariantCulture) + ";");
                }
                file_out.WriteLine(double_matriz[n_filas-1, n_cols-1].ToString(CultureInfo.InvariantCulture) + "]");
            }
        }
    }
}
