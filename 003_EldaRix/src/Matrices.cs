/*
 * Provides arithmetic, logic and equality for double and bool matrices built on the generic
 * Matrix<T> base, whose Values array is indexed [column, row]. Every arithmetic and logic operator
 * allocates a new result matrix and leaves its operands unchanged. The DoubleMatrix operators
 * accept a LongMatrix on either side and always return a DoubleMatrix, with long cells widened to
 * double. When both operands hold a single element, they are combined as plain scalars before any
 * shape check; otherwise, operands that fail HaveSameDimensions or CanMultiply throw a plain
 * Exception. The == and != overloads go through Equals, which also accepts boxed scalars for
 * single-element matrices.
 */
using System;

namespace EldaRix
{
    /// <summary>
    /// Every loop in this class reads and writes cells as Values[column, row], with the column
    /// index first.
    /// </summary>
    public class DoubleMatrix : Matrix<double>
    {
        /// <summary>
        /// default constructor - will be filled by Initialize
        /// </summary>
        public DoubleMatrix()
        {
        }

        /// <summary>
        /// creates a single element matrix
        /// </summary>
        /// <param name="singlevalue">a double value for this matrix</param>
        public DoubleMatrix(double singlevalue)
            : base(singlevalue)
        {
        }

        /// <summary>
        /// allocates storage but doesn't initialize it
        /// </summary>
        /// <param name="cols">number of columns</param>
        /// <param name="rows">number of rows</param>
        public DoubleMatrix(int cols, int rows)
            : base(cols, rows)
        {
        }

        /// <summary>
        /// Turns a square matrix into the identity in place. Default() runs first, then only the
        /// diagonal cells [i, i] are set to 1.0, so every other cell keeps whatever Default()
        /// leaves there. A 3x3 matrix ends with 1.0 at [0,0], [1,1] and [2,2].
        /// </summary>
        public void Identity()
        {
            // A non-square matrix throws before any cell is changed.
            if (this.NumberColumns != this.NumberRows)
            {
                throw new Exception("Calling Identity on Matrix that isn't square");
            }

            this.Default();

            for (int i = 0; i < this.NumberColumns; i++)
            {
                this.Values[i, i] = 1.0;
            }
        }

        public static DoubleMatrix operator + (DoubleMatrix a, DoubleMatrix b)
        {
            int i, j;

            // Two single-element operands add as scalars; for example, 2.5 and 1.0 give a new
            // single-element matrix holding 3.5. A single element paired with a larger matrix is
            // not broadcast and goes on to the shape check.
            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] + b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Addition of two Matrices that have different dimensions.");
            }

            // Columns are taken from a and rows from b; once the shape check has passed, these
            // match both operands.
            DoubleMatrix sum = new DoubleMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < sum.NumberColumns; i++)
            {
                for (j = 0; j < sum.NumberRows; j++)
                {
                    sum.Values[i, j] = a.Values[i, j] + b.Values[i, j];
                }
            }

            return sum;
        }
        /// <summary>
        /// In this mixed form, each long cell of a is widened to double before the add, so the
        /// result is a DoubleMatrix with the operands' shape.
        /// </summary>
        public static DoubleMatrix operator + (LongMatrix a, DoubleMatrix b)
        {
            int i, j;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] + b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Addition of two Matrices that have different dimensions.");
            }

            DoubleMatrix sum = new DoubleMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < sum.NumberColumns; i++)
            {
                for (j = 0; j < sum.NumberRows; j++)
                {
                    sum.Values[i, j] = a.Values[i, j] + b.Values[i, j];
                }
            }

            return sum;
        }
        /// <summary>
        /// Addition commutes, so this form swaps the operands and reuses the LongMatrix-first
        /// overload; the subtraction forms below cannot do this, so they repeat the loop instead.
        /// </summary>
        public static DoubleMatrix operator + (DoubleMatrix a, LongMatrix b)
        {
            return (b + a);
        }

        /// <summary>
        /// Computes the cell-wise difference a - b, with the same scalar shortcut and shape rule as
        /// addition; for example, cells 5.0 and 2.0 give 3.0.
        /// </summary>
        public static DoubleMatrix operator - (DoubleMatrix a, DoubleMatrix b)
        {
            int i, j;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] - b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Subtraction of two Matrices that have different dimensions.");
            }

            DoubleMatrix sum = new DoubleMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < sum.NumberColumns; i++)
            {
                for (j = 0; j < sum.NumberRows; j++)
                {
                    sum.Values[i, j] = a.Values[i, j] - b.Values[i, j];
                }
            }

            return sum;
        }
        /// <summary>
        /// Operand order matters: a's long cell minus b's double cell, so 7 and 2.5 give 4.5.
        /// </summary>
        public static DoubleMatrix operator - (LongMatrix a, DoubleMatrix b)
        {
            int i, j;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] - b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Subtraction of two Matrices that have different dimensions.");
            }

            DoubleMatrix sum = new DoubleMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < sum.NumberColumns; i++)
            {
                for (j = 0; j < sum.NumberRows; j++)
                {
                    sum.Values[i, j] = a.Values[i, j] - b.Values[i, j];
                }
            }

            return sum;
        }
        /// <summary>
        /// Mirror of the form above with the double on the left, so 2.5 and 7 give -4.5.
        /// </summary>
        public static DoubleMatrix operator - (DoubleMatrix a, LongMatrix b)
        {
            int i, j;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] - b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Subtraction of two Matrices that have different dimensions.");
            }

            DoubleMatrix sum = new DoubleMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < sum.NumberColumns; i++)
            {
                for (j = 0; j < sum.NumberRows; j++)
                {
                    sum.Values[i, j] = a.Values[i, j] - b.Values[i, j];
                }
            }

            return sum;
        }

        /// <summary>
        /// Computes the standard matrix product. The result has b's column count and a's row count,
        /// and cell [j, i] (column j, row i) sums a[k, i] * b[j, k] for k from 0 to a.NumberColumns
        /// - 1, which is row i of a times column j of b. For a with 2 columns and 3 rows and b with
        /// 4 columns and 2 rows, the product has 4 columns and 3 rows, and b is read at rows 0 and
        /// 1.
        /// </summary>
        public static DoubleMatrix operator * (DoubleMatrix a, DoubleMatrix b)
        {
            int i, j, k;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] * b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Multiplication of two Matrices that have unmatched dimensions.");
            }

            // The constructor takes (cols, rows), which is why b.NumberColumns comes first.
            DoubleMatrix product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    // The explicit 0.0 start is needed because += accumulates into the cell, and
                    // the (cols, rows) constructor is documented as not initializing storage.
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] * b.Values[j, k]);
                    }
                }
            }

            return product;
        }
        /// <summary>
        /// Same product with a long matrix on the left; each long cell is widened to double in the
        /// multiply, so the sums are double.
        /// </summary>
        public static DoubleMatrix operator * (LongMatrix a, DoubleMatrix b)
        {
            int i, j, k;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] * b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Multiplication of two Matrices that have unmatched dimensions.");
            }

            DoubleMatrix product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] * b.Values[j, k]);
                    }
                }
            }

            return product;
        }
        /// <summary>
        /// Same product with the long matrix on the right; operand order still sets the shape,
        /// using b's columns and a's rows.
        /// </summary>
        public static DoubleMatrix operator * (DoubleMatrix a, LongMatrix b)
        {
            int i, j, k;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                DoubleMatrix s = new DoubleMatrix(a.Values[0, 0] * b.Values[0, 0]);
                return s;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Multiplication of two Matrices that have unmatched dimensions.");
            }

            DoubleMatrix product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] * b.Values[j, k]);
                    }
                }
            }

            return product;
        }

        /// <summary>
        /// Uses the product's shape and loop, but each term is a quotient: cell [j, i] is the sum
        /// over k of a[k, i] / b[j, k]. For example, a with one row 2, 4 (2 columns) and b with one
        /// column 1, 2 (2 rows) give a single cell of 2/1 + 4/2 = 4. Double division by a zero cell
        /// yields infinity or NaN rather than an exception.
        /// </summary>
        public static DoubleMatrix operator / (DoubleMatrix a, DoubleMatrix b)
        {
            int i, j, k;

            DoubleMatrix product;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                // When both are single elements, this is the plain scalar quotient, so 7.0 and 2.0
                // give 3.5.
                product = new DoubleMatrix(a.Values[0, 0] / b.Values[0, 0]);
                return product;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Division of two Matrices that have unmatched dimensions.");
            }

            product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] / b.Values[j, k]);
                    }
                }
            }

            return product;
        }
        /// <summary>
        /// Long numerator cells are widened to double, so this is never integer division: 7 over
        /// 2.0 gives 3.5.
        /// </summary>
        public static DoubleMatrix operator / (LongMatrix a, DoubleMatrix b)
        {
            int i, j, k;

            DoubleMatrix product;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                product = new DoubleMatrix(a.Values[0, 0] / b.Values[0, 0]);
                return product;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Division of two Matrices that have unmatched dimensions.");
            }

            product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] / b.Values[j, k]);
                    }
                }
            }

            return product;
        }
        /// <summary>
        /// Long divisor cells are widened as well, so 7.0 over 2 gives 3.5.
        /// </summary>
        public static DoubleMatrix operator / (DoubleMatrix a, LongMatrix b)
        {
            int i, j, k;

            DoubleMatrix product;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                product = new DoubleMatrix(a.Values[0, 0] / b.Values[0, 0]);
                return product;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Division of two Matrices that have unmatched dimensions.");
            }

            product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] / b.Values[j, k]);
                    }
                }
            }

            return product;
        }

        /// <summary>
        /// Same shape and loop as the product, with each term a floating-point remainder: cell [j,
        /// i] is the sum over k of a[k, i] % b[j, k]. For example, a with one row 7, 9 and b with
        /// one column 4, 5 give 7 % 4 + 9 % 5 = 3 + 4 = 7.
        /// </summary>
        public static DoubleMatrix operator % (DoubleMatrix a, DoubleMatrix b)
        {
            int i, j, k;

            DoubleMatrix product;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                // Uses the C# double remainder, whose sign follows the dividend, so -7.5 % 2 gives
                // -1.5.
                product = new DoubleMatrix(a.Values[0, 0] % b.Values[0, 0]);
                return product;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Modulus division of two Matrices that have unmatched dimensions.");
            }

            product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] % b.Values[j, k]);
                    }
                }
            }

            return product;
        }
        /// <summary>
        /// Long cells of a are widened to double before the remainder is taken, so 7 % 2.5 gives 2.
        /// </summary>
        public static DoubleMatrix operator % (LongMatrix a, DoubleMatrix b)
        {
            int i, j, k;

            DoubleMatrix product;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                product = new DoubleMatrix(a.Values[0, 0] % b.Values[0, 0]);
                return product;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Modulus division of two Matrices that have unmatched dimensions.");
            }

            product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] % b.Values[j, k]);
                    }
                }
            }

            return product;
        }
        /// <summary>
        /// With a long divisor, 7.5 % 2 gives 1.5.
        /// </summary>
        public static DoubleMatrix operator % (DoubleMatrix a, LongMatrix b)
        {
            int i, j, k;

            DoubleMatrix product;

            if ((a.NumberElements == 1) && (b.NumberElements == 1))
            {
                product = new DoubleMatrix(a.Values[0, 0] % b.Values[0, 0]);
                return product;
            }

            if (!DoubleMatrix.CanMultiply(a, b))
            {
                throw new Exception("Modulus division of two Matrices that have unmatched dimensions.");
            }

            product = new DoubleMatrix(b.NumberColumns, a.NumberRows);

            for (j = 0; j < product.NumberColumns; j++)
            {
                for (i = 0; i < product.NumberRows; i++)
                {
                    product.Values[j, i] = 0.0;
                    for (k = 0; k < a.NumberColumns; k++)
                    {
                        product.Values[j, i] += (a.Values[k, i] % b.Values[j, k]);
                    }
                }
            }

            return product;
        }

        /// <summary>
        /// Type tests run in this order: LongMatrix, DoubleMatrix, boxed long, then boxed double;
        /// anything else, including null and a boxed int, gives false. Matrix comparisons need
        /// equal column and row counts and exactly equal cells, with long cells widened to double.
        /// Scalar comparisons succeed only for a single-element matrix, so one holding 5.0 equals
        /// 5L and 5.0 but not the int 5.
        /// </summary>
        public override bool Equals(object obj)
        {
            int i,j;

            if (obj is LongMatrix)
            {
                LongMatrix other = (LongMatrix)obj;

                if ((other.NumberColumns != this.NumberColumns) || (other.NumberRows != this.NumberRows))
                {
                    return false;
                }

                for (i = 0; i < this.NumberColumns; i++)
                {
                    for (j = 0; j < this.NumberRows; j++)
                    {
                        // This is exact == on doubles, so a cell computed as 0.1 + 0.2 does not
                        // match 0.3, and a NaN cell never matches.
                        if (other.Values[i, j] != this.Values[i, j])
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            if (obj is DoubleMatrix)
            {
                DoubleMatrix other = (DoubleMatrix)obj;

                if ((other.NumberColumns != this.NumberColumns) || (other.NumberRows != this.NumberRows))
                {
                    return false;
                }

                for (i = 0; i < this.NumberColumns; i++)
                {
                    for (j = 0; j < this.NumberRows; j++)
                    {
                        if (other.Values[i, j] != this.Values[i, j])
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            if (obj is long)
            {
                long other = (long)obj;

                if (this.NumberElements != 1)
                {
                    return false;
                }
                if (this.Values[0, 0] != other)
                {
                    return false;
                }

                return true;
            }

            if (obj is double)
            {
                double other = (double)obj;

                if (this.NumberElements != 1)
                {
                    return false;
                }
                if (this.Values[0, 0] != other)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A null a equals only a null b. Otherwise a null b gives false.
        /// </summary>
        public static bool operator == (DoubleMatrix a, object b)
        {
            // Casting to object makes this a reference test; writing a == null would call this
            // same operator again and recurse.
            if ((object)a == null)
            {
                return b == null;
            }
            // Defers to Equals, so m == 5.0 is true for a single-element matrix holding 5.0, and a
            // non-null a compared with null gives false.
            return a.Equals(b);
        }

        public static bool operator != (DoubleMatrix a, object b)
        {
            // Written as the exact negation of ==, including the null cases.
            if ((object)a == null)
            {
                return b != null;
            }
            if (a.Equals(b))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Boolean matrix with cell-wise AND, OR, XOR and NOT; unlike DoubleMatrix, it has no
    /// single-element shortcut, so every binary operator requires matching shapes.
    /// </summary>
    public class BoolMatrix : Matrix<bool>
    {
        /// <summary>
        /// default constructor - will be filled by Initialize
        /// </summary>
        public BoolMatrix()
            : base()
        {
        }

        /// <summary>
        /// creates a single element matrix
        /// </summary>
        /// <param name="singlevalue">a bool value for this matrix</param>
        public BoolMatrix(bool singlevalue)
            : base(singlevalue)
        {
        }

        /// <summary>
        /// allocates storage but doesn't initialize it
        /// </summary>
        /// <param name="cols">number of columns</param>
        /// <param name="rows">number of rows</param>
        public BoolMatrix(int cols, int rows)
            : base(cols, rows)
        {
        }

        /// <summary>
        /// Overrides the base default so that every cell is false; Identity calls this to clear the
        /// off-diagonal cells.
        /// </summary>
        public override void Default()
        {
            int i, j;

            for (i = 0; i < this.NumberColumns; i++)
            {
                for (j = 0; j < this.NumberRows; j++)
	            {
                    this.Values[i, j] = false;
	            }
            }
        }

        /// <summary>
        /// Square-only identity: every cell is cleared to false, then each [i, i] is set to true,
        /// so a 2x2 ends with true only at [0,0] and [1,1].
        /// </summary>
        public void Identity()
        {
            if (this.NumberColumns != this.NumberRows)
            {
                throw new Exception("Calling Identity on Matrix that isn't square");
            }

            this.Default();

            for (int i = 0; i < this.NumberColumns; i++)
            {
                this.Values[i, i] = true;
            }
        }

        /// <summary>
        /// Cell-wise AND after the shape check; on two plain bool values, &amp; gives the same
        /// result as &amp;&amp;, so true and false give false.
        /// </summary>
        public static BoolMatrix operator & (BoolMatrix a, BoolMatrix b)
        {
            int i, j;

            if (!BoolMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Bitwise AND of two Boolean Matrices that have different dimensions.");
            }

            BoolMatrix result = new BoolMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < result.NumberColumns; i++)
            {
                for (j = 0; j < result.NumberRows; j++)
                {
                    result.Values[i, j] = a.Values[i, j] & b.Values[i, j];
                }
            }

            return result;
        }

        /// <summary>
        /// Cell-wise OR: a result cell is true when either operand's cell is true.
        /// </summary>
        public static BoolMatrix operator | (BoolMatrix a, BoolMatrix b)
        {
            int i, j;

            if (!BoolMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Bitwise AND of two Bool Matrices that have different dimensions.");
            }

            BoolMatrix result = new BoolMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < result.NumberColumns; i++)
            {
                for (j = 0; j < result.NumberRows; j++)
                {
                    result.Values[i, j] = a.Values[i, j] | b.Values[i, j];
                }
            }

            return result;
        }

        /// <summary>
        /// Cell-wise XOR: a result cell is true only when the two cells differ, so m ^ m is all
        /// false.
        /// </summary>
        public static BoolMatrix operator ^ (BoolMatrix a, BoolMatrix b)
        {
            int i, j;

            if (!BoolMatrix.HaveSameDimensions(a, b))
            {
                throw new Exception("Bitwise XOR of two Bool Matrices that have different dimensions.");
            }

            BoolMatrix result = new BoolMatrix(a.NumberColumns, b.NumberRows);

            for (i = 0; i < result.NumberColumns; i++)
            {
                for (j = 0; j < result.NumberRows; j++)
                {
                    result.Values[i, j] = a.Values[i, j] ^ b.Values[i, j];
                }
            }

            return result;
        }

        /// <summary>
        /// Unary, so there is no shape check; the result copies a's shape, each cell is the
        /// negation of a's cell, and applying ~ twice gives back equal values.
        /// </summary>
        public static BoolMatrix operator ~ (BoolMatrix a)
        {
            int i, j;

            BoolMatrix result = new BoolMatrix(a.NumberColumns, a.NumberRows);

            for (i = 0; i < result.NumberColumns; i++)
            {
                for (j = 0; j < result.NumberRows; j++)
                {
                    result.Values[i, j] = !a.Values[i, j] ? true : false;
                }
            }

            return result;
        }
     
        /// <summary>
        /// Matches another BoolMatrix of the same shape with identical cells, or a boxed bool when
        /// this matrix has exactly one element. Every other object, including null, a DoubleMatrix
        /// and a LongMatrix, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            int i, j;

            if (obj is BoolMatrix)
            {
                BoolMatrix other = (BoolMatrix)obj;

                if ((other.NumberColumns != this.NumberColumns) || (other.NumberRows != this.NumberRows))
                {
                    return false;
                }

                for (i = 0; i < this.NumberColumns; i++)
                {
                    for (j = 0; j < this.NumberRows; j++)
                    {
                        if (other.Values[i, j] != this.Values[i, j])
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            if (obj is bool)
            {
                bool other = (bool)obj;

                if (this.NumberElements != 1)
                {
                    return false;
                }

                if (this.Values[0, 0] != other)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A null a equals only a null b. Otherwise a null b gives false.
        /// </summary>
        public static bool operator == (BoolMatrix a, object b)
        {
            // The reference test through object avoids recursing into this operator.
            if ((object)a == null)
            {
                return b == null;
            }
            return a.Equals(b);
        }

        public static bool operator != (BoolMatrix a, object b)
        {
            // Negation of ==, so a null matrix differs from every non-null b.
            if ((object)a == null)
            {
                return b != null;
            }
            if (a.Equals(b))
            {
                return false;
            }

            return true;
        }


    }
}
