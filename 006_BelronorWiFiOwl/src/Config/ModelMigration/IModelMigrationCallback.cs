namespace Belronor.WiFiOwl.Config.ModelMigration{
    /// <summary>
    /// Интерфейс обработчика событий апгрейда
    /// </summary>
    public interface IModelMigrationCallback:IProgressCallback{
        /// <summary>
        /// выполнит действие при обнаружении различия между моделями
        /// в системе и в файле, в который выполняется миграция
        /// </summary>
        void onFindModelDiff(string descr);
        /// <summary>
        /// выполнит действие при необходимости пропуска операции
        /// </summary>
        void onSkipItem(string descr);
        /// <summary>
        /// задает версии моделей (из БД и из файла)
        /// </summary>
        void setModelVersions(System.Version oldv, System.Version newv);
    }

    /// <summary>
    /// Интерфейс контроля прогресса по выполнению каждого из шагов операции
    /// </summary>
    public interface IProgressCallback{
        /// <summary>
        /// начало шага
        /// </summary>
        /// <param name="name">имя шага</param>
        /// <param name="weight">вес шага - максимальное значение прогресса на этом
        /// шаге. Для каждой из операций вес задается константой</param>
        void newStep(string name, int weight);

        /// <summary>
        /// прогресс
        /// </summary>
        /// <param name="progress">целое число больше или равно 0 и меньше или равно
        /// weight (вес шага, задается в newStep)</param>
        void progress(int progress);
    }
}
