/*
 * Maps XML for XmlSerializer: a Metadata root holds one Mnemonics element, whose repeated Mnemonic
 * children each give an Id attribute, with their element text read as Value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MetadataServices.Models
{

  public class Mnemonic
  {
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Id { get; set; }
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value { get; set; }
  }

  public class Mnemonics
  {
    [System.Xml.Serialization.XmlElementAttribute("Mnemonic")]
    public List<Mnemonic> Mnemonic { get; set; }
  }

  [XmlRoot(ElementName = "Metadata")]
  public class MnemonicMetadata
  {
    [XmlElementAttribute("Mnemonics")]
    public Mnemonics Mnemonics { get; set; }
  }
}
