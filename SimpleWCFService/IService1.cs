/*
 * Service contract with two operations: one returns text for an integer, the other takes and
 * returns a CompositeType.
 */
namespace SimpleWCFService
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        string GetData(int value);

        [OperationContract]
        CompositeType GetDataUsingDataContract(CompositeType composite);
    }
}
