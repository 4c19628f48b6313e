/*
 * Wraps one IParameter with a display order so it can be placed among other BP74E display
 * elements. The parameter is kept as given and exposed read-only.
 */
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    public class BP74EParameterViewModel : BP74EDisplayElementViewModel
    {
        #region BP74E Fields

        private string _className = nameof(BP74EParameterViewModel);

        #endregion BP74E Fields

        #region BP74E Constructors

        /// <summary>
        /// displayOrder is 0 when omitted. A null parameter is stored as null, with no check here.
        /// </summary>
        public BP74EParameterViewModel(IParameter parameter, int displayOrder = 0)
        {
            ViewModelType = nameof(BP74EParameterViewModel);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>()
                {
                    new Argument() { Name = nameof(parameter), Value = parameter, Type = "string" },
                    new Argument() { Name = nameof(displayOrder), Value = displayOrder, Type = "int" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, ViewModelType, entryArguments, null, null), LogLevel.Debug);
            }
            Parameter = parameter;
            DisplayOrder = displayOrder;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.Debug);
        }

        #endregion BP74E Constructors

        #region BP74E Properties

        /// <summary>
        /// The setter is private and only the constructor assigns it, so the wrapped parameter
        /// stays the same for the life of the view model.
        /// </summary>
        public IParameter Parameter { get; private set; }

        #endregion BP74E Properties
    }
}
