using Ionic.Zip;
using BaseServices.Services;
using BaseServices.Models;
using Common;
using Common.Models;
using Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Applications.Core;
using EltaNia.Models.Feature;
using EltaNia.Models.Workorder;
using MetadataServices.Metadata;

namespace EltaNia.Services
{
	public class TemplateServices : ITemplateServices
	{
		private string _logPrefix = "TemplateServices.";
		protected IDataService _dataService;
		protected IMetadataService _metadataService;

		#region ctor

		/// <summary>
		/// Creates a new instance of TemplateSerivces.
		/// </summary>
		public TemplateServices(IDataService dataService, IMetadataService metadataService)
		{
			_dataService = dataService;
			_metadataService = metadataService;

		}

		public TemplateServices(){}

		#endregion

		/// <summary>
		/// Creates the scm template.
		/// </summary>
		/// <param name="templateInputArguments">The template input arguments.</param>
		/// <returns></returns>
		public ErrorCodes CreateSCMTemplate(TemplateInputArguments templateInputArguments)
		{
			ErrorCodes templateArchive = ErrorCodes.fail;

			try
			{

				if (templateInputArguments != null)
				{
					string[] destPath = templateInputArguments.DestinationPath.Split('\\');
					var templateName = destPath[destPath.Length - 1];
					string tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), templateName);
					XmlSerializer serializer = new XmlSerializer(typeof(TemplateInputArguments));

					//remove namespace while serialize input xml file
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
					ns.Add("", "");
					// The XML is written to a temp file named after the destination file, and that
					// same name becomes the zip entry name. The file is deleted once the archive
					// is written.
					using (StreamWriter sw = new StreamWriter(tempDir))
					{
						//To create empty features
						templateInputArguments.Features = new FeatureGroup();
						templateInputArguments.Features.Features = new List<Feature>();

						if (templateInputArguments.TemplateParametersBucket.Count > 0)
						{
							TemplateParameters(templateInputArguments.TemplateParametersBucket,
										  templateInputArguments);
						}

						serializer.Serialize(sw, templateInputArguments, ns);
					}

					var archiveCreated = CreateZippedFile(tempDir, templateInputArguments.DestinationPath);
					if (File.Exists(tempDir))
					{
						File.Delete(tempDir);
					}
					if (archiveCreated)
					{
						templateArchive = ErrorCodes.success;
					}

				}
			}
			catch (Exception ex)
			{
				templateArchive = ErrorCodes.fail;
				MsgLogger.Instance.Log(ex);
				// The exception is rethrown after logging, so callers see exceptions as well as
				// the fail result.
				throw;
			}

			return templateArchive;
		}

		/// <summary>
		/// Imports the template.
		/// </summary>
		/// <param name="sourceFilePath">The source file path.</param>
		/// <param name="destinationFilePath">The destination file path.</param>
		/// <returns></returns>
		public ErrorCodes ImportTemplate(string sourceFilePath, string destinationFilePath)
		{
			ErrorCodes response = ErrorCodes.templateImportFailed;

			try
			{
				XmlDocument xmlDoc = GetZippedXmlDoc(sourceFilePath);

				if (xmlDoc != null)
				{

					string tempDir1 = string.Empty;
					// The exported file's Template element becomes the root of the imported document,
					// as the work order stores a template, and the header is dropped. If the node is
					// missing, the null dereference below is caught, and the import returns
					// templateImportFailed.
					XmlNode templateFeature = xmlDoc.SelectSingleNode("ExportedTemplate/Template");
					string[] tempa = sourceFilePath.Split('\\');

					// The temp file is named after the source file with the .zst or .zip text
					// removed. Replace removes every match, not only the extension at the end.
					if (tempa[tempa.Length - 1].Contains(Resources.DOT_ZST))
					{
						tempDir1 = tempa[tempa.Length - 1].Replace(Resources.DOT_ZST, "");
					}
					else
					{
						tempDir1 = tempa[tempa.Length - 1].Replace(Resources.DOT_ZIP, "");
					}


					string tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tempDir1);

					XmlDocument newTemplateXmlDoc = new XmlDocument();
					XmlDeclaration xmldecl;
					xmldecl = newTemplateXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
					newTemplateXmlDoc.LoadXml(xmldecl.OuterXml + templateFeature.OuterXml);
					newTemplateXmlDoc.Save(tempDir);

					var archiveCreated = CreateZippedFile(tempDir, destinationFilePath);
					if (File.Exists(tempDir))
					{
						File.Delete(tempDir);
					}
					if (archiveCreated)
					{
						response = ErrorCodes.success;
					}

				}

			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);


			}

			return response;
		}

		/// <summary>
		/// Gets the template nodes data.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="nodeNames">The node names.</param>
		/// <returns></returns>
		public Dictionary<string, XmlNode> GetTemplateNodesData(string filePath,
																   List<string> nodeNames)
		{
			var templateData = new Dictionary<string, XmlNode>();

			try
			{
				XmlDocument xmlDocument;
				if (ReadZipFile(filePath, out xmlDocument))
				{
					foreach (var nodeName in nodeNames)
					{
						// A requested node that is absent is stored as null under its name. A
						// repeated name in nodeNames makes Add throw, and that error is only
						// logged, leaving the dictionary partly filled.
						templateData.Add(nodeName, xmlDocument.SelectSingleNode(nodeName));
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw new DiagnosticException
				{
					ErrorCode = (int)ErrorCodes.notAllowedtoWrite,
					ErrorDesc =
						_metadataService.TranslationMetadata.Get(Resources.NO_PERMISSION_TO_WRITE_FILE,
																 TargetMetadataType.User),
				};
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}

			return templateData;
		}

		/// <summary>
		/// Exports the template.
		/// </summary>
		/// <param name="exportTemplateInputArguments">The export template input arguments.</param>
		/// <returns></returns>
		public ErrorCodes ExportTemplate(ExportTemplateInputArguments exportTemplateInputArguments)
		{
			ErrorCodes response = ErrorCodes.templateExportFailed;
			try
			{
				//go and get the desired file name
				string[] destPath = exportTemplateInputArguments.DestinationFilePath.Split('\\');
				var templateName = destPath[destPath.Length - 1];
				string tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), templateName);


				XmlDocument xmlDoc = GetZippedXmlDoc(exportTemplateInputArguments.FilePathToExport);

				if (xmlDoc != null)
				{
					// The text up to the TEMPLATE_INPUT_ARGUMENT_TAG is used as the opening of the
					// new document. The stored Template element taken from the file is then placed
					// inside it, and the tag closes it. If the tag is absent, IndexOf returns -1, and
					// Substring throws into the general catch, which returns templateExportFailed.
					string templateContentFirstNode = exportTemplateInputArguments.ExportedTemplateNodeContent.Substring(
						0,
						exportTemplateInputArguments.ExportedTemplateNodeContent.
							IndexOf(Resources.TEMPLATE_INPUT_ARGUMENT_TAG));
					XmlNode templateFeature = xmlDoc.DocumentElement;

					string newDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tempDir);

					var newTemplateXmlDoc = new XmlDocument();

					string xmlContents = templateContentFirstNode;
					xmlContents += templateFeature.OuterXml;
					xmlContents += Resources.TEMPLATE_INPUT_ARGUMENT_TAG;

					newTemplateXmlDoc.LoadXml(xmlContents);
					newTemplateXmlDoc.Save(newDir);
					// An existing destination is deleted first, so the archive is written new
					// instead of adding an entry to an old zip.
					if (File.Exists(exportTemplateInputArguments.DestinationFilePath))
					{
						File.Delete(exportTemplateInputArguments.DestinationFilePath);
					}

					var archiveCreated = CreateZippedFile(newDir, exportTemplateInputArguments.DestinationFilePath);
					if (File.Exists(newDir))
					{
						File.Delete(newDir);
					}
					if (archiveCreated)
					{
						response = ErrorCodes.success;
					}

				}

			}
			catch (UnauthorizedAccessException)
			{
				throw new DiagnosticException
				{
					ErrorCode = (int)ErrorCodes.notAllowedtoWrite,
					ErrorDesc =
						_metadataService.TranslationMetadata.Get(Resources.NO_PERMISSION_TO_WRITE_FILE,
																 TargetMetadataType.User),
				};
			}
			catch (IOException ex)
			{
				// This HResult is the Win32 "disk full" code. Any other IOException is swallowed
				// without logging and ends as templateExportFailed.
				if (ex.HResult == -2147024784)
				{
					throw new DiagnosticException()
					{
						ErrorCode = (int)ErrorCodes.notEnoughSpace,
						ErrorDesc = _metadataService.TranslationMetadata.Get(Resources.INSUFFICIENT_DISK_SPACE, TargetMetadataType.User)

					};
				}

			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}

			return response;
		}

		/// <summary>
		/// Reads the zip file.
		/// </summary>
		/// <param name="destinationFilePath">The destination file path.</param>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns></returns>
		private bool ReadZipFile(string destinationFilePath, out XmlDocument xmlDocument)
		{
			bool isSuccessful = false;
			string extractedFilePath = "";
			string extractedDirName = "";
			xmlDocument = null;
			try
			{


				bool extracted = false;
				string[] destPath = destinationFilePath.Split('\\');
				StringBuilder sbDest = new StringBuilder();
				for (int i = 0; i < destPath.Length - 1; i++)
				{
					sbDest.Append(destPath[i]);
					sbDest.Append(@"\");
				}
				extractedDirName = sbDest.ToString();
				// Extraction goes into a folder next to the archive, named by
				// TEMP_EXPORT_TEMPLATE_FILENAME, and the folder is deleted afterwards. Write
				// access to the archive's own folder is therefore needed, and its absence is
				// reported as notAllowedtoWrite.
				extractedDirName += Resources.TEMP_EXPORT_TEMPLATE_FILENAME;
				using (ZipFile zipFile = new ZipFile(destinationFilePath, System.Text.Encoding.UTF8))
				{
					zipFile.Password = Resources.TEMPLATE_PASSWORD;
					ExtractAllInsideFolder(zipFile, extractedDirName);
					if (zipFile.EntryFileNames.Count > 0)
					{

						Directory.CreateDirectory(extractedDirName);

						// Only the first entry is read. Archives made by CreateZippedFile hold
						// exactly one entry, the temp XML file, stored at the archive root.
						extractedFilePath = Path.Combine(extractedDirName, zipFile.EntryFileNames.ElementAt(0));
						// The entry is renamed to end in .xml, and the path takes the renamed file's
						// name, which is loaded below. For example "t.adt" becomes "t.xml".
						File.Move(extractedFilePath, extractedFilePath = Path.ChangeExtension(extractedFilePath, Resources.XML));

						extracted = true;

					}
				}


				if (extracted)
				{
					xmlDocument = new XmlDocument();
					xmlDocument.Load(extractedFilePath);
					isSuccessful = true;
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw new DiagnosticException
				{
					ErrorCode = (int)ErrorCodes.notAllowedtoWrite,
					ErrorDesc =
						_metadataService.TranslationMetadata.Get(Resources.NO_PERMISSION_TO_WRITE_FILE,
																 TargetMetadataType.User),
				};
			}
			catch (Exception ex)
			{
				xmlDocument = null;
				isSuccessful = false;
				MsgLogger.Instance.Log(ex);
			}
			finally
			{
				// The extraction folder goes whether or not the file could be read.
				if (Directory.Exists(extractedDirName))
				{
					Directory.Delete(extractedDirName, true);
				}
			}

			return isSuccessful;
		}

		private XmlDocument GetZippedXmlDoc(string filePath)
		{
			XmlDocument xmlDoc = null;
			string extractedFilePath = "";
			// This uses one fixed folder under the system temp path for every call, and the folder
			// is deleted after each read. Two reads running at the same time would share this
			// folder.
			string tempDirPath = System.IO.Path.GetTempPath() + Resources.TEMP_EXPORT_TEMPLATE_FILENAME;

			try
			{


				bool extracted = false;

				using (ZipFile zipFile = new ZipFile(filePath, System.Text.Encoding.UTF8))
				{
					zipFile.Password = Resources.TEMPLATE_PASSWORD;
					ExtractAllInsideFolder(zipFile, tempDirPath);
					if (zipFile.EntryFileNames.Count > 0)
					{

						extractedFilePath = Path.Combine(tempDirPath, zipFile.EntryFileNames.ElementAt(0));
						// The path takes the renamed file's name, which is loaded below (an entry "T v1.5" becomes "T v1.xml").
						File.Move(extractedFilePath, extractedFilePath = Path.ChangeExtension(extractedFilePath, Resources.XML));

						extracted = true;

					}
				}


				if (extracted)
				{
					var newXmlDoc = new XmlDocument();
					if (extractedFilePath.EndsWith(Resources.DOT_ZIP) || extractedFilePath.EndsWith(Resources.DOT_ZST))
					{
						// ReadZipFile's 4-character extension strip; the path here already names the
						// file renamed to .xml above, so it does not apply.
						extractedFilePath = extractedFilePath.Substring(0, extractedFilePath.Length - 4);
					}
					newXmlDoc.Load(extractedFilePath);
					xmlDoc = newXmlDoc;

				}

				if (Directory.Exists(tempDirPath))
				{
					Directory.Delete(tempDirPath, true);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including a wrong password or a bad entry path, is only logged,
				// and the method returns null. Callers treat null as import or export failure.
				MsgLogger.Instance.Log(ex);


			}

			return xmlDoc;
		}

		private void TemplateParameters(List<IFnPElement> templateParametersBucket, TemplateInputArguments templateInputArguments)
		{
			templateInputArguments.Features = new FeatureGroup { Features = new List<Feature>() };

			foreach (var element in templateParametersBucket)
			{
				// Elements without children become plain features. Elements with children are
				// filled through the recursive overload before the feature is added.
				if (element.ChildElements == null)
				{
					Feature features = AssignFeatureProperties(element);
					templateInputArguments.Features.Features.Add(features);
				}
				else
				{
					var feature = AssignFeatureProperties(element);
					TemplateParameters(element.ChildElements, feature);
					templateInputArguments.Features.Features.Add(feature);
				}
			}
		}
		/// <summary>
		/// Assigns the Feature Properties
		/// </summary>
		/// <param name="fnPElement"></param>
		/// <returns></returns>
		private Feature AssignFeatureProperties(IFnPElement fnPElement)
		{
			try
			{
				string value = fnPElement.Parameter.ID;

				var featureVal = new Feature()
				{
					ID = value,
					Value = (fnPElement.Parameter.RawValue?.Value?.ToString())

				};

				// Byte arrays are written as hex pairs joined by '-', the format the ByteArray
				// branch of AddParameterValue parses back.
				if (fnPElement.Parameter.RawValue?.Type == ValueDataType.ByteArray)
				{

					var arrayValue = fnPElement.Parameter.RawValue.Value as byte[];
					if (arrayValue != null)
					{
						featureVal.Value = BitConverter.ToString(arrayValue);
					}

				}

				StringBuilder builder = new StringBuilder();

				if (fnPElement.Parameter.Properties.Enumerations != null)
				{
					for (int i = 0; i < fnPElement.Parameter.Properties.Enumerations.Count; i++)
					{
						builder.Append(fnPElement.Parameter.Properties.Enumerations[i].Key);
						if (i < (fnPElement.Parameter.Properties.Enumerations.Count - 1))
						{
							builder.Append(Resources.SEPARATOR_FOR_NUMERIC_VALUES);
						}
					}
				}

				featureVal.EnumerationValues = (builder.ToString());

				return featureVal;
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
				// A failure yields null, and that null is still added to the feature list by the
				// caller.
				return null;
			}

		}


		/// <summary>
		/// This is used to add feature details from fnpelement into exporting template input arguments xml elements
		/// </summary>
		/// <param name="children"></param>
		/// <param name="parentFeature"></param>
		private void TemplateParameters(List<IFnPElement> children, Feature parentFeature)
		{
			parentFeature.SubFeatures = new SubFeatureGroup();
			parentFeature.SubFeatures.SubFeature = new List<SubFeature>();

			try
			{
				// Elements that have children are sent to ProcessSubFeatureNode. Leaf elements are
				// split again by IsFeature in ProcessFeatureParameters.
				List<IFnPElement> subFeatures = children.Where(e => e.ChildElements != null).ToList();
				List<IFnPElement> subParameters = children.Where(e => e.ChildElements == null).ToList();

				ProcessFeatureParameters(subParameters, parentFeature);
				ProcessSubFeatureNode(subFeatures, parentFeature);

			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// splits the elements without children into parameters and sub features and adds them to the feature
		/// </summary>
		/// <param name="subParameters">collection of elements without children</param>
		/// <param name="parentFeature">instance of feature model</param>
		private void ProcessFeatureParameters(List<IFnPElement> subParameters, Feature parentFeature)
		{
			try
			{
				if (subParameters != null && subParameters.Count > 0)
				{
					List<IFnPElement> parameters = subParameters.Where(e => !e.IsFeature).ToList();
					List<IFnPElement> features = subParameters.Where(e => e.IsFeature).ToList();

					ProcessSubFeatureForFeatureParameter(parameters, parentFeature);
					AssignSubFeaturesToFeature(features, parentFeature);
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// collect the sub feature and its parameters from fnpelement and add collected data to exporting xml data
		/// </summary>
		/// <param name="subParameters">collection of element having sub feature and its parameters</param>
		/// <param name="parentFeature">instance of feature model</param>
		private void ProcessSubFeatureForFeatureParameter(List<IFnPElement> subParameters, Feature parentFeature)
		{
			try
			{
				if (subParameters != null && subParameters.Count > 0)
				{
					// All non-feature leaf parameters are grouped under a single sub feature whose
					// ID is DEFAULT_STRING. AddParameterValue relies on this ID to skip the
					// group's own entry.
					SubFeature defaultSubFeature = new SubFeature();

					defaultSubFeature.ID = Resources.DEFAULT_STRING;
					defaultSubFeature.TemplateParameterGroup = new TemplateParameterGroup();
					defaultSubFeature.TemplateParameterGroup.Parameters = new List<TemplateParameterArguments>();

					foreach (var childType in subParameters)
					{
						var parameterArguments = new TemplateParameterArguments();
						ExportingSubFeatureParameter(childType, parameterArguments);
						defaultSubFeature.TemplateParameterGroup.Parameters.Add(parameterArguments);
					}

					parentFeature.SubFeatures.SubFeature.Add(defaultSubFeature);
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// adds each element as a sub feature of the feature
		/// </summary>
		/// <param name="subFeatures">collection of sub feature elements</param>
		/// <param name="parentFeature">instance of feature model</param>
		private void AssignSubFeaturesToFeature(List<IFnPElement> subFeatures, Feature parentFeature)
		{
			try
			{
				if (subFeatures != null && subFeatures.Count > 0)
				{
					foreach (var childType in subFeatures)
					{
						SubFeature subFeature = new SubFeature();
						ExportingSubFeatureOrInnerSubFeature(childType, subFeature);
						parentFeature.SubFeatures.SubFeature.Add(subFeature);
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}


		/// <summary>
		/// Processes the Sub Feature nodes.
		/// </summary>
		/// <param name="subFeatures">Sub Feature Node.</param>
		/// <param name="parentFeature">instance of feature model</param>
		private void ProcessSubFeatureNode(List<IFnPElement> subFeatures, Feature parentFeature)
		{
			try
			{
				if (subFeatures != null && subFeatures.Count > 0)
				{
					foreach (var childType in subFeatures)
					{
						List<IFnPElement> jointCharacteristicsOrfeatures = childType.ChildElements.Where(e => e.ChildElements != null).ToList();
						List<IFnPElement> childParameters = childType.ChildElements.Where(e => e.ChildElements == null).ToList();

						if (jointCharacteristicsOrfeatures != null && jointCharacteristicsOrfeatures.Count > 0)
						{
							// The deeper levels are gathered in innerFeature and saved as sub features of
							// parentFeature, where the template reader finds their parameters.
							Feature innerFeature = new Feature();
							TemplateParameters(jointCharacteristicsOrfeatures, innerFeature);
							parentFeature.SubFeatures.SubFeature.AddRange(innerFeature.SubFeatures.SubFeature);
						}

						// A child whose own children all have children gets an empty
						// childParameters list, so no sub feature is added for it.
						AssignSubFeatureToInnerSubFeature(childParameters, childType, parentFeature);
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}


		/// <summary>
		/// add inner sub feature data from fnpelement into exporting xml
		/// </summary>
		/// <param name="childParameters">inner sub feature data</param>
		/// <param name="templateFeature">exporting data model</param>
		private void AssignInnerSubFeatureToParameterCollection(List<IFnPElement> childParameters, SubFeature templateFeature)
		{
			try
			{
				if (childParameters != null && childParameters.Count > 0)
				{
					templateFeature.TemplateParameterGroup = new TemplateParameterGroup();
					templateFeature.TemplateParameterGroup.Parameters = new List<TemplateParameterArguments>();

					foreach (var childType in childParameters)
					{
						TemplateParameterArguments parameters = new TemplateParameterArguments();
						ExportingSubFeatureParameter(childType, parameters);
						templateFeature.TemplateParameterGroup.Parameters.Add(parameters);
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// process the sub-feature node from the fnpelement
		/// </summary>
		/// <param name="jointCharacteristicsOrfeatures"></param>
		/// <param name="childType"></param>
		/// <param name="parentFeature"></param>
		private void AssignSubFeatureToInnerSubFeature(List<IFnPElement> jointCharacteristicsOrfeatures, IFnPElement childType, Feature parentFeature)
		{
			try
			{
				if (jointCharacteristicsOrfeatures != null && jointCharacteristicsOrfeatures.Count > 0)
				{
					SubFeature exportTemplateInputArgument = new SubFeature();
					ExportingSubFeatureOrInnerSubFeature(childType, exportTemplateInputArgument);

					List<IFnPElement> subParameters = jointCharacteristicsOrfeatures.Where(e => e.IsFeature == false).ToList();
					List<IFnPElement> jointCharacteristicsOrfeature = jointCharacteristicsOrfeatures.Where(e => e.IsFeature).ToList();

					AssignInnerSubFeatureToParameterCollection(subParameters, exportTemplateInputArgument);
					AssignJointCharacteristicToinnerSubFeature(jointCharacteristicsOrfeature, exportTemplateInputArgument);

					parentFeature.SubFeatures.SubFeature.Add(exportTemplateInputArgument);

				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// add sub-feature node data into exporting xml model
		/// </summary>
		/// <param name="jointCharacteristicsOrfeatures">the collection of node having innersubfeature or subfeature</param>
		/// <param name="exportTemplateInputArgument">the instance of exporting model</param>
		private void AssignJointCharacteristicToinnerSubFeature(List<IFnPElement> jointCharacteristicsOrfeatures, SubFeature exportTemplateInputArgument)
		{
			try
			{
				if (jointCharacteristicsOrfeatures != null && jointCharacteristicsOrfeatures.Count > 0)
				{
					exportTemplateInputArgument.InnerSubFeature = new List<SubFeature>();

					foreach (var childType in jointCharacteristicsOrfeatures)
					{
						SubFeature innerSubFeature = new SubFeature();
						ExportingSubFeatureOrInnerSubFeature(childType, innerSubFeature);
						exportTemplateInputArgument.InnerSubFeature.Add(innerSubFeature);
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// This method is used to export the parameters into export XML file
		/// </summary>
		/// <param name="exportFeatureInput">Type of Element.</param>
		/// <param name="exportParameter">Template Parameter Argument for a Parameter</param> 
		private void ExportingSubFeatureParameter(
			IFnPElement exportFeatureInput, TemplateParameterArguments exportParameter)
		{
			try
			{
				var type = exportFeatureInput.Parameter.Properties.DataType;
				// Only numeric types and Enumeration fill in the parameter. Double, String and
				// Boolean leave it with no ID or value, and an empty argument is still added by
				// the caller.
				switch (type)
				{
					case ValueDataType.Float64:
					case ValueDataType.Float32:
					case ValueDataType.Int32:
					case ValueDataType.UInt32:
					case ValueDataType.Char:
					case ValueDataType.Int16:
					case ValueDataType.UInt16:
					case ValueDataType.UInt8:
					case ValueDataType.Int64:
					case ValueDataType.UInt64:
						exportParameter.ID = exportFeatureInput.Parameter.ID;
						exportParameter.Value = (exportFeatureInput.Parameter.RawValue?.Value?.ToString());
						exportParameter.MinValue = exportFeatureInput.Parameter.MinLimit;
						exportParameter.MaxValue = exportFeatureInput.Parameter.MaxLimit;
						break;
					case ValueDataType.Double:

						break;
					case ValueDataType.String:

						break;
					case ValueDataType.Boolean:

						break;
					case ValueDataType.Enumeration:
						exportParameter.ID = exportFeatureInput.Parameter.ID;
						exportParameter.Value = (exportFeatureInput.Parameter.RawValue?.Value?.ToString());



						StringBuilder stringBuilder = new StringBuilder();
						// Unlike the sub feature version below, this loop has no null check. A
						// missing Enumerations list throws, and the catch only logs it, leaving ID
						// and Value set but EnumerationValues unset.
						foreach (var enumProperties in exportFeatureInput.Parameter.Properties.Enumerations)
						{
							if (stringBuilder.Length > 0)
							{
								stringBuilder.Append(Resources.SEPARATOR_FOR_NUMERIC_VALUES);
							}
							stringBuilder.Append(enumProperties.Key);
						}
						exportParameter.EnumerationValues = stringBuilder.ToString();
						break;
				}


			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}


		/// <summary>
		/// This method is used to export the sub features into export XML file
		/// </summary>
		/// <param name="exportFeatureInput">Element of Type either SubFeature or Inner SubFeature.</param>
		/// <param name="exportSubFeature">Template Parameter Argument belonging to a Sub Feature or Inner Sub Feature</param> 
		private void ExportingSubFeatureOrInnerSubFeature(
			IFnPElement exportFeatureInput, SubFeature exportSubFeature)
		{
			try
			{
				var type = exportFeatureInput.Parameter.Properties.DataType;
				switch (type)
				{
					case ValueDataType.Float64:
					case ValueDataType.Float32:
					case ValueDataType.Int32:
					case ValueDataType.UInt32:
					case ValueDataType.Char:
					case ValueDataType.Int16:
					case ValueDataType.UInt16:
					case ValueDataType.UInt8:
					case ValueDataType.Int64:
					case ValueDataType.UInt64:
						exportSubFeature.ID = exportFeatureInput.Parameter.ID;
						exportSubFeature.Value = (exportFeatureInput.Parameter.RawValue?.Value?.ToString());
						exportSubFeature.MinValue = exportFeatureInput.Parameter.MinLimit;
						exportSubFeature.MaxValue = exportFeatureInput.Parameter.MaxLimit;
						break;
					case ValueDataType.Double:

						break;
					case ValueDataType.String:

						break;
					case ValueDataType.Boolean:

						break;
					case ValueDataType.Enumeration:
						exportSubFeature.ID = exportFeatureInput.Parameter.ID;
						exportSubFeature.Value = (exportFeatureInput.Parameter.RawValue?.Value?.ToString());



						StringBuilder stringBuilder = new StringBuilder();
						if (exportFeatureInput.Parameter.Properties.Enumerations != null)
						{
							foreach (var enumProperties in exportFeatureInput.Parameter.Properties.Enumerations)
							{
								if (stringBuilder.Length > 0)
								{
									stringBuilder.Append(Resources.SEPARATOR_FOR_NUMERIC_VALUES);
								}
								stringBuilder.Append(enumProperties.Key);
							}
						}

						exportSubFeature.EnumerationValues = stringBuilder.ToString();
						break;
				}


			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
		}

		/// <summary>
		/// Creates the zipped file.
		/// </summary>
		/// <param name="tempDir">The temporary dir.</param>
		/// <param name="destinationFileName">Name of the destination file.</param>
		/// <returns></returns>
		private bool CreateZippedFile(string tempDir, string destinationFileName)
		{
			bool isFileZipped = false;
			try
			{
				// The destination must contain a backslash, because the text before the last one
				// is taken as the folder to create. A bare file name makes Substring throw, and
				// the method then returns false.
				string fileName = destinationFileName.Substring(0, destinationFileName.LastIndexOf(@"\"));
				if (!Directory.Exists(fileName))
				{
					Directory.CreateDirectory(fileName);
				}
				using (ZipFile zipFile = new ZipFile(destinationFileName, System.Text.Encoding.UTF8))
				{
					zipFile.Password = Resources.TEMPLATE_PASSWORD;
					// The file is added at the archive root under its own name. This is the one
					// entry that the readers take with ElementAt(0).
					zipFile.AddFile(tempDir, "");
					zipFile.Save();
					isFileZipped = true;
				}


			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}

			return isFileZipped;
		}

		/// <summary>
		/// Reads the template.
		/// </summary>
		/// <param name="selectedTemplate">The selected template.</param>
		/// <returns></returns>
		public Dictionary<string, object> ReadTemplate(WorkOrderTemplate selectedTemplate)
		{
			var paramsToWrite = new Dictionary<string, object>();

			try
			{
				string tempDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Resources.READ_TEMPLATE_SUBFOLDER;

				var templatePath = tempDir + selectedTemplate.TName;
				if (File.Exists(templatePath))
				{
					string tempDir1 = String.Empty;
					XmlSerializer serializer = new XmlSerializer(typeof(TemplateInputArguments));

					// If extraction fails, the path is the empty string and the FileStream
					// constructor throws. The catch below logs the error and rethrows it to the
					// caller.
					FileStream filestream = new FileStream(ExtractXmlfromZipFile(templatePath, ref tempDir1), FileMode.Open, FileAccess.Read);
					TemplateInputArguments templateInputArgs =
						(TemplateInputArguments)serializer.Deserialize(filestream);

					filestream.Close();

					if (Directory.Exists(tempDir1))
					{
						Directory.Delete(tempDir1, true);
					}

					// A template whose CanWrite flag is false yields an empty dictionary, the same
					// result as a missing template file.
					if (templateInputArgs.CanWrite)
					{
						CreateTemplateParameters(paramsToWrite, templateInputArgs);
					}
					else
					{
						return paramsToWrite;
					}
				}
			}


			catch (Exception ex)
			{
				MsgLogger.Instance.LogMeassage("Error Reading Template." + ex.Message, LogLevel.INFO);

				throw;
			}

			return paramsToWrite;
		}
		private void CreateTemplateParameters(Dictionary<string, object> paramsToWrite, TemplateInputArguments templateInputArgs)
		{
			if (templateInputArgs.Features != null)
			{
				foreach (var feature in templateInputArgs.Features.Features)
				{
					AddParameterValue(paramsToWrite, feature);
				}
			}


		}

		/// <summary>
		/// Adds the parameter value.
		/// </summary>
		/// <param name="paramsToWrite">The parameters to write.</param>
		/// <param name="obj">The object.</param>
		private void AddParameterValue(Dictionary<string, object> paramsToWrite, object obj)
		{
			var feature = obj as Feature;

			if (feature != null)
			{

				AddParameterValue(paramsToWrite, feature.ID, feature.Value);
				if (feature.SubFeatures != null)
				{
					foreach (var subFeature in feature.SubFeatures.SubFeature)
					{
						AddParameterValue(paramsToWrite, subFeature);
					}
				}
			}
			else
			{
				var subFeature = obj as SubFeature;

				if (subFeature != null)
				{

					// The synthetic sub feature written by ProcessSubFeatureForFeatureParameter
					// carries DEFAULT_STRING as its ID and has no value of its own. Only its
					// parameters are collected here.
					if (subFeature.ID != Resources.DEFAULT_STRING)
					{
						AddParameterValue(paramsToWrite, subFeature.ID, subFeature.Value);
					}
					if (subFeature.TemplateParameterGroup != null)
					{
						foreach (var parameter in subFeature.TemplateParameterGroup.Parameters)
						{
							AddParameterValue(paramsToWrite, parameter.ID, parameter.Value);
						}
					}
					// Inner sub features nest as deep as the tree goes; their values are taken as well.
					subFeature.InnerSubFeature?.ForEach(innerSubFeature => AddParameterValue(paramsToWrite, innerSubFeature));
				}
			}


		}

		/// <summary>
		/// Adds the parameter value.
		/// </summary>
		/// <param name="paramsToWrite">The parameters to write.</param>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		private void AddParameterValue(Dictionary<string, object> paramsToWrite, string id, object value)
		{

			var source = nameof(AddParameterValue);
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "method start", _logPrefix, source, null, null, null), LogLevel.TRACE);
			try
			{
				// The first value seen for an id wins. Later duplicates, for example the same
				// parameter under two sub features, are ignored and not added again.
				if (!paramsToWrite.ContainsKey(id))
				{
					// parameterProps is read for its DataType before the null checks further down,
					// so an id with no properties throws here. The catch logs it, and the id is
					// left out of the result.
					var parameterProps = _dataService.GetProperties(id);

					//Create a RawValue type
					var rawValue = new ParameterValue(null)
					{
						Id = id,
						Type = parameterProps.DataType,
						Value = value
					};
					if (rawValue.Type == ValueDataType.ByteArray)
					{
						var byteValue = rawValue.Value as string;
						if (byteValue != null)
						{
							// A byte array is stored in the template as hex pairs joined by '-',
							// the format BitConverter.ToString writes in AssignFeatureProperties.
							// For example "0A-FF-10" becomes { 0x0A, 0xFF, 0x10 }. A pair that is
							// not valid hex throws here, and the catch below then skips this id.
							rawValue.Value =
							byteValue.Split('-')
								  .Select(e => Convert.ToByte(e, 16))
								  .ToArray();
						}

					}

					// Unit conversion runs before display formatting, so the display format is
					// applied to the value in the current unit, not to the value as stored.
					if (parameterProps != null && !string.IsNullOrEmpty(parameterProps.UnitMnemonic))
					{
						//uom in template is always in current uom that was of the time it was created
						string mnemonic = parameterProps.UnitMnemonic;
						var unit = value;
						var family = parameterProps.UnitFamily ?? string.Empty;
						string errorMsg;
						object targetObj;
						// value.ToString() throws when the stored value is null. The catch then
						// drops this id, so no entry with a null value is ever added.
						_dataService.UoMService.ConvertToCurrent(unit.ToString(), mnemonic, family, out errorMsg, out targetObj);
						value = targetObj;
					}
					if (parameterProps != null && !string.IsNullOrEmpty(parameterProps.DisplayFormat))
					{
						value = _dataService.GetDisplayValueFromDisplayFormat(parameterProps.DisplayFormat, Convert.ToString(value), new Parameter(parameterProps)
						{
							RawValue = rawValue
						});
					}

					paramsToWrite.Add(id, value);
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error:", _logPrefix, source, null, null, ex), LogLevel.ERROR);

			}

		}

		/// <summary>
		/// Extracts the path of the XML path from zip file.
		/// </summary>
		/// <param name="fileLocationToOpen">The file location to open.</param>
		/// <param name="extractedDirName">The directory the file is extracted to.</param>
		/// <returns></returns>
		private string ExtractXmlfromZipFile(string fileLocationToOpen, ref string extractedDirName)
		{
			string extractedFilePath = "";
			try
			{
				// This extracts into a TEMP folder next to the template file itself, unlike the
				// other readers, which use the system temp path. ReadTemplate deletes this folder
				// afterwards.
				extractedDirName = Path.Combine(Path.GetDirectoryName(fileLocationToOpen), Resources.TEMP);
				using (ZipFile zipFile = new ZipFile(fileLocationToOpen, System.Text.Encoding.UTF8))
				{
					zipFile.Password = Resources.TEMPLATE_PASSWORD;
					ExtractAllInsideFolder(zipFile, extractedDirName);
					if (zipFile.EntryFileNames.Count > 0)
					{
						// The file name is taken as given. There is no rename to .xml, because
						// ReadTemplate deserializes the extracted entry directly.
						Directory.CreateDirectory(extractedDirName);
						extractedFilePath = Path.Combine(extractedDirName, zipFile.EntryFileNames.ElementAt(0));
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex);
			}
			return extractedFilePath;
		}

		/// <summary>
		/// Extracts all entries of the archive, requiring every entry to stay inside the target folder.
		/// </summary>
		/// <param name="zipFile">The opened archive.</param>
		/// <param name="extractDir">The folder to extract to.</param>
		private static void ExtractAllInsideFolder(ZipFile zipFile, string extractDir)
		{
			// Every entry path is resolved and checked against the base folder before anything is
			// written, so one entry whose name climbs out with ".." or an absolute path makes the
			// whole extraction throw and leaves no file behind. The trailing separator matters:
			// without it a base of "C:\Temp\x" would accept an entry that resolves to
			// "C:\Temp\xy\file".
			string baseDir = Path.GetFullPath(extractDir);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseDir += Path.DirectorySeparatorChar;
			}
			foreach (ZipEntry entry in zipFile.Entries)
			{
				string targetPath = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
				if (!targetPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
				{
					throw new InvalidDataException("Archive entry lies outside the extraction folder: " + entry.FileName);
				}
			}
			// Extraction happens only after every entry has passed the check above. Existing files
			// of the same name are overwritten, so a leftover from an earlier run does not block a
			// new read.
			zipFile.ExtractAll(extractDir, ExtractExistingFileAction.OverwriteSilently);
		}

	}
}
