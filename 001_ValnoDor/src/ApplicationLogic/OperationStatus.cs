namespace ValnoDor.ApplicationLogic
{
    /// <summary>
    /// showcases the succes or failur of an operation, without showing the returned object
    /// </summary>
    public class OperationStatus
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// returns an object with a boolean, indicating the success of the operation
    /// </summary>
    /// <typeparam name="T">the type of the underlying object which the operation returns</typeparam>
    public class OperationStatus<T> : OperationStatus
    {
        /// <summary>
        /// Holds the default of T until set, so check IsSuccess before reading it.
        /// </summary>
        public T Entity { get; set; }
    }
}
