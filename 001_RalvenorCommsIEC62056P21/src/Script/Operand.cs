using System;

namespace Ralvenor.Comms.IEC62056P21.Script
{
    /// <summary>
    /// Holds a script value as text and converts it to a number only when asked.
    /// </summary>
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
                    Double data = Convert.ToDouble(operandValue);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public Double NumberValue
        {
            get
            {
                // Parsed with the current culture, so the decimal separator follows the machine's
                // settings.
                return Convert.ToDouble(operandValue);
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
