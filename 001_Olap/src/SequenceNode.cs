using Welralix.Olap.Schema;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask;
using TaskHost = Microsoft.SqlServer.Dts.Runtime.TaskHost;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using System.Data.OleDb;

/// <summary>
/// Класс объекта пакета класса PackageBuilder
/// </summary>
internal class SequenceNode {
    /// <summary>
    /// Null only for the root builder, which overrides CreateContainer and FindRootScope, so the
    /// parent is never dereferenced there.
    /// </summary>
    private SequenceNode _parent;
    private DtsContainer _task;
    private IDTSSequence _sequence;

    #region Конструкторы
    /// <summary>
    /// Конструктор объекта пакета
    /// </summary>
    /// <param name="parent"> Ссылка на пакет-родитель</param>
    /// <param name="sequenceName"> Имя объекта</param>
    internal SequenceNode(SequenceNode parent, string sequenceName) {
        _parent = parent;
        // The parent must already have its sequence, because CreateContainer adds the new
        // container into the parent's executables.
        create(sequenceName);
    }
    #endregion

    private void create(string sequenceName) {
        _task = CreateContainer();
        _task.Name = sequenceName;
        // Null when an override of CreateContainer returns a container that is not a sequence;
        // AddSqlTask, AddSqlFileTask and child nodes then fail.
        _sequence = _task as IDTSSequence;
    }

    /// <summary>
    /// Создание контейнера выполнения на основе типа контейнера
    /// </summary>
    /// <returns>Созданный контейнер выполнения</returns>
    internal virtual DtsContainer CreateContainer() {
        // Virtual and called from the constructor, so an override runs before the subclass's own
        // constructor body and cannot rely on its fields.
        return this._parent.GetSequence().Executables.Add("STOCK:SEQUENCE") as Sequence;
    }

    #region Методы навигации
    /// <summary>
    /// Поиск корневого построителя пакета
    /// </summary>
    /// <returns>Пакет</returns>
    internal virtual PackageBuilder FindRootScope() {
        // Walks up parent by parent until a node that overrides this method answers.
        return GetParent().FindRootScope();
    }
    #endregion

    /// <summary>
    /// Метод получения ссылки на контейнер
    /// </summary>
    /// <returns></returns>
    internal DtsContainer GetContainer() {
        return this._task;
    }

    /// <summary>
    /// Метод получения родительского объекта
    /// </summary>
    /// <returns></returns>
    internal virtual SequenceNode GetParent() {
        return this._parent;
    }

    /// <summary>
    /// Метод получения объекта задачи контейнера
    /// </summary>
    /// <returns>Объект задачи контейнера</returns>
    internal IDTSSequence GetSequence() {
        return this._sequence;
    }

    /// <summary>
    /// Метод предварительного создания объектов
    /// </summary>
    internal virtual void OnInitialize() {
    }

    /// <summary>
    /// The SQL text is read at run time from the file behind queryPathConnection. Both managers are
    /// referenced by name, so they must already belong to the package.
    /// </summary>
    internal Microsoft.SqlServer.Dts.Runtime.Executable AddSqlFileTask(string tasksName, ConnectionManager connectionManager, ConnectionManager queryPathConnection) {
        Microsoft.SqlServer.Dts.Runtime.TaskHost task = this.GetSequence().Executables.Add("STOCK:SQLTask") as TaskHost;
        task.Name = tasksName;
        Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask.IDTSExecuteSQL ISqlTask = task.InnerObject as IDTSExecuteSQL;
        ISqlTask.Connection = connectionManager.Name;
        ISqlTask.SqlStatementSourceType = SqlStatementSourceType.FileConnection;
        ISqlTask.SqlStatementSource = queryPathConnection.Name;
        return task;
    }

    /// <summary>
    /// The SQL text is stored inside the task as given. The connection is bound by name, so
    /// renaming the manager later breaks the task.
    /// </summary>
    internal Microsoft.SqlServer.Dts.Runtime.Executable AddSqlTask(string tasksName, ConnectionManager connectionManager, string sqlStatment) {
        Microsoft.SqlServer.Dts.Runtime.TaskHost task = this.GetSequence().Executables.Add("STOCK:SQLTask") as TaskHost;
        task.Name = tasksName;
        Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask.IDTSExecuteSQL ISqlTask = task.InnerObject as IDTSExecuteSQL;
        ISqlTask.Connection = connectionManager.Name;
        ISqlTask.SqlStatementSourceType = SqlStatementSourceType.DirectInput;
        ISqlTask.SqlStatementSource = sqlStatment;
        return task;
    }

    /// <summary>
    /// Both executables must be direct children of this node's sequence, or the constraint cannot
    /// be added.
    /// </summary>
    internal void AddPrecedenceConstraint(Executable First, Executable Second) {
        GetSequence().PrecedenceConstraints.Add(First, Second);
    }
}
