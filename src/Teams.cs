/*
 * Stores the ActLibrary it is given; the class has no other members.
 */
namespace IxviVex
{
    public class Teams
    {
        private ActLibrary ac;

        public Teams(ActLibrary actLibrary)
        {
            ac = actLibrary;
        }
    }
}
