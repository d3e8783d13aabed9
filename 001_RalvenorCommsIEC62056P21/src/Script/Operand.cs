/*
 * Holds one script value as text and reads it either as a string or, through invariant-culture
 * conversion, as a double.
 */
using System;
using System.Globalization;

namespace Ralvenor.Comms.IEC62056P21.Script
{
    class Operand
    {
        private String operandValue;

        public Operand()
        {
            operandValue = null;
        }

        public Operand( String opernandValue)
        {
            this.operandValue = opernandValue;
        }

        public string OperandValue
        {
            get
            {
                return this.operandValue;
            }
            set
            {
                this.operandValue = value;
            }
        }

        public bool IsNumber
        {
            get
            {
                try
                {
                    Double data = Convert.ToDouble(operandValue, CultureInfo.InvariantCulture);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Text that IsNumber rejects makes this throw FormatException.
        /// </summary>
        public Double NumberValue
        {
            get
            {
                // Parsed with '.' as the decimal point, as the lexer writes numbers.
                return Convert.ToDouble(operandValue, CultureInfo.InvariantCulture);
            }
        }

        public String StringValue
        {
            get
            {
                return operandValue;
            }
        }

        public override String ToString()
        {
            return operandValue;
        }

    }
}
