namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// Интерфейс определяет методы для доступа к хранилищу состояний 
    /// </summary>
    public interface IOperationResultSynchronizer
    {
        /// <summary>
        /// Получить состояние процесса, на основании идентификаторов сессии и процесса (потока)
        /// </summary>
        /// <param name="sessionID">Идентификатор сессии</param>
        /// <param name="processGUID">Идентификатор процесса, потока</param>
        /// <returns>состояние процесс</returns>
        UpdatePanelExtenderEventArgs GetOperationState(string sessionID, string processGUID);

        /// <summary> 
        /// Сохранить состояние процесса
        /// </summary>
        /// <param name="sessionID">Идентификатор сессии</param>
        /// <param name="processGUID">Идентификатор процесса, потока</param>
        /// <param name="e">Аргументы события, содержащие информацию о состоянии процесса</param>
        void SetOperationState(string sessionID, string processGUID, UpdatePanelExtenderEventArgs e);

        /// <summary>
        /// Очистить состояние 
        /// </summary>
        /// <param name="sessionID">Идентификатор сессии</param>
        void ClearOperationStates(string sessionID);
    }
}
