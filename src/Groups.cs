using Act.Framework;

namespace IxviVex
{
    /// <summary>
    /// Group-specific helpers over the base entity helpers.
    /// </summary>
    public class Groups : MutableEntities
    {
        public Groups(ActLibrary actLibrary)
            : base(actLibrary, RecordType.Group)
        {
        }
    }
}
