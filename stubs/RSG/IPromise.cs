// Stand-in for the RSG promise library (C-Sharp-Promise): src only names the two interfaces.
namespace RSG
{
    public interface IPromise
    {
    }

    public interface IPromise<PromisedT>
    {
    }
}
