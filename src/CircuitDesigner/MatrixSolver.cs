/*
 * Solves a linear system A·X = B by Gaussian elimination with partial pivoting, overwriting A and
 * B as it goes. SolveMatrix calls PartialPivoting once per column, eliminates the entries below
 * the pivot and then back-substitutes. VisualizeMatrix prints a matrix row by row to the console.
 * Constructing a MatrixSolver runs Test, which solves a fixed 3x3 system.
 */
using System;
using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;

namespace CircuitDesigner
{
    public class MatrixSolver
    {
        public static void VisualizeMatrix(double[,] matrix)
        {
            int rows = matrix.GetLength(0);
            int cols = matrix.GetLength(1);

            for (int i = 0; i < rows; i++)
            {
                string row = "";
                for (int j = 0; j < cols; j++)
                {
                    row += matrix[i, j] + " ";
                }
                Console.WriteLine(row.TrimEnd());
            }
        }

        /// <summary>
        /// Swaps row k, in A and B together, with the row at or below it that has the largest
        /// absolute value in column k, to avoid dividing by small pivots; on a tie the earlier row
        /// is kept.
        /// </summary>
        private static void PartialPivoting(double[,] A, double[] B, int k)
        {
            int n = A.GetLength(0);
            double maxValue = Math.Abs(A[k, k]);
            int maxRow = k;

            for (int i = k + 1; i < n; i++)
            {
                if (Math.Abs(A[i, k]) > maxValue)
                {
                    maxValue = Math.Abs(A[i, k]);
                    maxRow = i;
                }
            }

            if (maxRow != k)
            {
                for (int j = 0; j < n; j++)
                {
                    double temp = A[k, j];
                    A[k, j] = A[maxRow, j];
                    A[maxRow, j] = temp;
                }
                double tempB = B[k];
                B[k] = B[maxRow];
                B[maxRow] = tempB;
            }
        }

        /// <summary>
        /// A must be at least n x n, where n is the length of B. Example: with A {{1,2},{3,4}} and
        /// B {5,6}, pivoting swaps the rows, and factor 1/3 turns row two into {0, 2/3} with B
        /// value 3, so X1 = 4.5 and X0 = (6 - 18) / 3 = -4.
        /// </summary>
        public static double[] SolveMatrix(double[,] A, double[] B)
        {
            int n = B.Length;
            double[] X = new double[n];

            for (int k = 0; k < n; k++)
            {
                PartialPivoting(A, B, k);
                for (int i = k + 1; i < n; i++)
                {
                    // After pivoting, a zero pivot means the whole column below it is zero, so
                    // elimination skips it.
                    if (A[k, k] != 0)
                    {
                        double factor = A[i, k] / A[k, k];
                        // Starts at column k because the columns to the left of k are already zero
                        // in these rows.
                        for (int j = k; j < n; j++)
                        {
                            A[i, j] -= factor * A[k, j];
                        }
                        B[i] -= factor * B[k];
                    }
                }
            }

            for (int i = n - 1; i >= 0; i--)
            {
                double sum = B[i];
                for (int j = i + 1; j < n; j++)
                {
                    sum -= A[i, j] * X[j];
                }

                // A zero diagonal gives 0 for that unknown instead of dividing by zero.
                if (A[i, i] == 0)
                    X[i] = 0;
                else
                    X[i] = sum / A[i, i];
            }

            return X;
        }

        public static void Test()
        {
            double[,] A = new double[,]
            {
                { 0.5, 0.0, -5},
                { -0.1, 0.3, -0.2},
                { 1, 0.4, 1}
            };

            double[] B = new double[]
            {
                9,
                0,
                0
            };

            double[] X = SolveMatrix(A, B);

            Console.WriteLine("Solution Vector X:");
        }

        public MatrixSolver(DiagramView dv)
        {
            Test();
        }
    }
}
