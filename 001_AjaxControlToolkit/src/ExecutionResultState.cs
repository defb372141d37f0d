using AjaxControlToolkit.LongOperations;


namespace AjaxControlToolkit
{
    /// <summary>
    /// Описывает возможные состояние результата
    /// </summary>
    public enum ExecutionResultState
    {
        /// <summary>
        /// Состояние результата не задано
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Выполняется
        /// </summary>
        Executing,
        /// <summary>
        /// Выполнена успешно
        /// </summary>
        Successed,
        /// <summary>
        /// Ошибка
        /// </summary>
        Error,
        /// <summary>
        /// Отменена
        /// </summary>
        Canceled,
        /// <summary>
        /// В очереди
        /// </summary>
        Started,
        /// <summary>
        /// Не найден
        /// </summary>
        NotFound
    }

    /// <summary>
    /// Supplies the object that runs a long operation. Its Execute returns the operation result as
    /// a string, which states such as Successed or Error accompany.
    /// </summary>
    public delegate IOperationExecutor GetExecutorDelegate();
}
