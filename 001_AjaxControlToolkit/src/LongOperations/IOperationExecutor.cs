namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// Определяет интерфейс объекта, выполняющего длительную операцию
    /// </summary>
    public interface IOperationExecutor
    {
        /// <summary>
        /// Выполнить длительную операцию и возвратить результат. 
        /// </summary>
        /// <returns>результат операции</returns>
        string Execute();
    }
}
