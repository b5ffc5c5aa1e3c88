/*
 * Stores the ActLibrary it is given; the class has no other members.
 */
namespace IxviVex
{
    public class Relationships
    {
        private ActLibrary ac;

        public Relationships(ActLibrary actLibrary)
        {
            ac = actLibrary;
        }
    }
}
