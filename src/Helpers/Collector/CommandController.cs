using TELTAFEN.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Reflection;

namespace TELTAFEN.Helpers.Collector {
    /// <summary>
    /// Класс для работы с командами TELTAFEN, содержит свойства и методы
    /// </summary>
    class CommandController : ICommandCollector, ICommandRunner {
        private ObservableCollection<TELTAFENCommand> _commands;
        private ExternalCommandData _commandData;
        private string _message;
        private ElementSet _elements;

        /// <summary>
        /// Свойство, содержащее коллекцию команд
        /// </summary>
        public ObservableCollection<TELTAFENCommand> Commands { get => _commands; }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        public CommandController(ExternalCommandData commandData, ref string message, ElementSet elements) {
            _commandData = commandData;
            // The string is copied here, so a message a command writes into _message never reaches
            // the caller's ref argument.
            _message = message;
            _elements = elements;
            _commands = new ObservableCollection<TELTAFENCommand>(CollectAll());
        }

        /// <summary>
        /// Метод, сканирующий сборку и собирающий все подклассы команды в коллекцию
        /// </summary>
        /// <returns></returns>
        public List<TELTAFENCommand> CollectAll() {
            Type baseType = typeof(TELTAFENCommand);
            // Only types that derive from TELTAFENCommand in the same assembly are found; an
            // abstract subclass would fail when invoked below.
            List<Type> results = Assembly.GetAssembly(baseType).GetTypes().Where(t => t.IsSubclassOf(baseType)).ToList();
            List<TELTAFENCommand> commandList = new List<TELTAFENCommand>();
            foreach(Type type in results) {
                // Each command needs a public parameterless constructor; without one
                // GetConstructor returns null and the Invoke call throws.
                commandList.Add(type.GetConstructor(new Type[] { }).Invoke(null) as TELTAFENCommand);
            }
            return commandList;
        }

        /// <summary>
        /// Метод, вызывающий метод Execute всех команд коллекции
        /// </summary>
        public void RunAll() {
            foreach(TELTAFENCommand command in _commands) {
                // All commands share one _message field, so a later command sees whatever an
                // earlier one wrote.
                command.Execute(_commandData, ref _message, _elements);
            }
        }

        /// <summary>
        /// Метод, вызывающий команду по имени
        /// </summary>
        /// <param name="nameCommand">Имя команды</param>
        public void Run(string nameCommand) {
            // An unknown name or a duplicate is not reported: nothing runs, or only the first
            // match runs.
            _commands.FirstOrDefault(c => c.Name == nameCommand)?.Execute(_commandData, ref _message, _elements);
        }
    }
}
