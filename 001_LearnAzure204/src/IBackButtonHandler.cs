/*
 * Declares a contract with a single parameterless void Back method.
 */
namespace LearnAzure204
{
    public interface IBackButtonHandler
    {
        void Back();
    }
}
