/*
 * Holds the file path of one histogram graph image, so that the path can be an item in a graph
 * image container. The path is stored exactly as given, with no check for null, empty or missing
 * files. Entry and exit are logged at LogLevel.Max, and the argument list is built only when that
 * level is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Applications.Core;

using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class BP97GraphViewModel : CollectionItemViewModel
    {
        #region Public Properties

        /// <summary>
        /// Gets the graph image's path.
        /// </summary>
        public string ImagePath { get; private set; }
        #endregion
        #region Private Fields

        private string _className = "BP97GraphViewModel";

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor that accepts a graph image's path as a parameter.
        /// </summary>
        /// <param name="imagePath">Graph image's path</param>
        public BP97GraphViewModel(string imagePath)
        {
            string functionName = "BP97GraphViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Max))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = nameof(imagePath), Value = imagePath, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Entered ", _className, functionName, arguments), LogLevel.Max);
            }

            // The path is set once here, and the private setter keeps it fixed for the life of the
            // item.
            ImagePath = imagePath;

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Exiting ", _className, functionName), LogLevel.Max);
        }
        #endregion
    }
}
