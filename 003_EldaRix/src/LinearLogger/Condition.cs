/*
 * A source record that adds a condition type and a signed-compare flag; the base constructor
 * rejects a null parent and sets Mask to 0xff.
 */
namespace EldaRix.LinearLogger
{
    public class Condition : SourceRecordBase
    {
        public ConditionType ConditionType { get; protected set; }

        public bool IsSignedCompare { get; protected set; }

        public Condition(ILinearLogger parent, SourceType type, ushort segment, ushort address, ConditionType condition, bool signed) 
            : base(parent, type, segment, address)
        {
            this.ConditionType = condition;
            this.IsSignedCompare = signed;
        }
    }
}
