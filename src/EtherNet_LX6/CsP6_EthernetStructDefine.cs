// One Modbus-TCP link and its operation table, as the two Ethernet dialogs exchange them.
//
// XML layout (attribute names are the field names; enums are written as their numbers,
// FunctionCode as the Modbus code, bools as true/false):
//
//   <EthernetLink Id="1" VarName="MB_TCP_MST_0" Protocol="0" Ip="192.168.1.2" Port="502"
//                 Timeout="500" ConnNum="0" CtrlVarReal="GVL.En" EnCtrl="true">
//     <OperCfg ScaleType="1">
//       <Oper ID="1" Name="slave" SlaveID="255" TriggerMode="0" TriggerTime="1000"
//             TriggerElemReal="" FunctionCode="3" SlaveAddress="0" Count="1"
//             MapAddressReal="D200" ResendSum="1" FinishFlagReal="" />
//       ...
//     </OperCfg>
//   </EthernetLink>
//
// GetXML writes by FORM_TYPE: ALL_CFG every link attribute and <OperCfg>; LINK_CFG_FORM every
// link attribute, no <OperCfg>; OPER_CFG_FORM only Id and VarName, and <OperCfg>. It writes into
// the document's existing <EthernetLink> root (made if missing), replacing an older <OperCfg>, so
// a link part can be written over a full link without losing its table.
// XMLToStruct reads what is present (a missing number reads 0, a missing or null string empty)
// and keys the <Oper> elements 1..n in document order.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CsP6_EthernetStructDefine
{
	public enum FORM_TYPE
	{
		LINK_CFG_FORM,
		OPER_CFG_FORM,
		ALL_CFG
	}

	public enum PTOTOCOL_TYPE
	{
		MODBUSTCP_MASTER,
		MODBUSTCP_SLAVE,
		MODBUSFREETCP_SLAVE
	}

	public enum SCALE_TYPE
	{
		HEXADECIMAL,
		DECIMALISM
	}

	public enum FUNCTION_CODE
	{
		READ_COIL = 1,
		READ_DISCRETE_INPUTS = 2,
		READ_HOLDING_REGISTERS = 3,
		READ_INPUT_REGISTERS = 4,
		WRIET_SINGLE_COIL = 5,
		WTITE_SINGLE_REGISTER = 6,
		WRITE_MULTIPLE_COILS = 15,
		WRITE_MULTIPLE_REGISTERS = 16
	}

	public enum TRIGGER_MODE
	{
		CIRCULATION,
		EDGE_TAIGGER
	}

	public struct Ethernet_OPER_T
	{
		public uint ID;
		public string Name;
		public uint SlaveID;
		public TRIGGER_MODE TriggerMode;
		public uint TriggerTime;
		public string TriggerElemReal;
		public FUNCTION_CODE FunctionCode;
		public uint SlaveAddress;
		public uint Count;
		public string MapAddressReal;
		public uint ResendSum;
		public string FinishFlagReal;
	}

	public struct Ethernet_OPERCFG_T
	{
		public SCALE_TYPE ScaleType;
		public Dictionary<uint, Ethernet_OPER_T> DicOpet;
	}

	public struct Ethernet_LINK_T
	{
		public uint Id;
		public string VarName;
		public PTOTOCOL_TYPE Protocol;
		public string Ip;
		public uint Port;
		public uint Timeout;
		public uint ConnNum;
		public string CtrlVarReal;
		public bool EnCtrl;
		public Ethernet_OPERCFG_T EthernetOperCfg;
	}

	public static class XmlStructConverter
	{
		private const string LinkTag = "EthernetLink";
		private const string OperCfgTag = "OperCfg";
		private const string OperTag = "Oper";

		public static void XMLToStruct(XmlDocument xmlDoc, ref Ethernet_LINK_T link)
		{
			XmlElement root = xmlDoc.DocumentElement;
			link.Id = U(root, "Id");
			link.VarName = S(root, "VarName");
			link.Protocol = (PTOTOCOL_TYPE)U(root, "Protocol");
			link.Ip = S(root, "Ip");
			link.Port = U(root, "Port");
			link.Timeout = U(root, "Timeout");
			link.ConnNum = U(root, "ConnNum");
			link.CtrlVarReal = S(root, "CtrlVarReal");
			link.EnCtrl = S(root, "EnCtrl") == "true";
			link.EthernetOperCfg.DicOpet = new Dictionary<uint, Ethernet_OPER_T>();
			if (!(root[OperCfgTag] is XmlElement cfg))
			{
				return;
			}
			link.EthernetOperCfg.ScaleType = (SCALE_TYPE)U(cfg, "ScaleType");
			uint key = 1;
			foreach (XmlElement e in cfg.GetElementsByTagName(OperTag))
			{
				Ethernet_OPER_T oper = new Ethernet_OPER_T
				{
					ID = U(e, "ID"),
					Name = S(e, "Name"),
					SlaveID = U(e, "SlaveID"),
					TriggerMode = (TRIGGER_MODE)U(e, "TriggerMode"),
					TriggerTime = U(e, "TriggerTime"),
					TriggerElemReal = S(e, "TriggerElemReal"),
					FunctionCode = (FUNCTION_CODE)U(e, "FunctionCode"),
					SlaveAddress = U(e, "SlaveAddress"),
					Count = U(e, "Count"),
					MapAddressReal = S(e, "MapAddressReal"),
					ResendSum = U(e, "ResendSum"),
					FinishFlagReal = S(e, "FinishFlagReal")
				};
				link.EthernetOperCfg.DicOpet.Add(key++, oper);
			}
		}

		public static void GetXML(ref XmlDocument xmlDoc, ref Ethernet_LINK_T link, FORM_TYPE formType)
		{
			XmlElement root = xmlDoc.DocumentElement;
			if (root == null)
			{
				root = xmlDoc.CreateElement(LinkTag);
				xmlDoc.AppendChild(root);
			}
			root.SetAttribute("Id", link.Id.ToString());
			root.SetAttribute("VarName", link.VarName ?? string.Empty);
			if (formType != FORM_TYPE.OPER_CFG_FORM)
			{
				root.SetAttribute("Protocol", ((int)link.Protocol).ToString());
				root.SetAttribute("Ip", link.Ip ?? string.Empty);
				root.SetAttribute("Port", link.Port.ToString());
				root.SetAttribute("Timeout", link.Timeout.ToString());
				root.SetAttribute("ConnNum", link.ConnNum.ToString());
				root.SetAttribute("CtrlVarReal", link.CtrlVarReal ?? string.Empty);
				root.SetAttribute("EnCtrl", link.EnCtrl ? "true" : "false");
			}
			if (formType == FORM_TYPE.LINK_CFG_FORM)
			{
				return;
			}
			if (root[OperCfgTag] != null)
			{
				root.RemoveChild(root[OperCfgTag]);
			}
			XmlElement cfg = xmlDoc.CreateElement(OperCfgTag);
			cfg.SetAttribute("ScaleType", ((int)link.EthernetOperCfg.ScaleType).ToString());
			root.AppendChild(cfg);
			if (link.EthernetOperCfg.DicOpet == null)
			{
				return;
			}
			foreach (Ethernet_OPER_T oper in link.EthernetOperCfg.DicOpet.OrderBy(p => p.Key).Select(p => p.Value))
			{
				XmlElement e = xmlDoc.CreateElement(OperTag);
				e.SetAttribute("ID", oper.ID.ToString());
				e.SetAttribute("Name", oper.Name ?? string.Empty);
				e.SetAttribute("SlaveID", oper.SlaveID.ToString());
				e.SetAttribute("TriggerMode", ((int)oper.TriggerMode).ToString());
				e.SetAttribute("TriggerTime", oper.TriggerTime.ToString());
				e.SetAttribute("TriggerElemReal", oper.TriggerElemReal ?? string.Empty);
				e.SetAttribute("FunctionCode", ((int)oper.FunctionCode).ToString());
				e.SetAttribute("SlaveAddress", oper.SlaveAddress.ToString());
				e.SetAttribute("Count", oper.Count.ToString());
				e.SetAttribute("MapAddressReal", oper.MapAddressReal ?? string.Empty);
				e.SetAttribute("ResendSum", oper.ResendSum.ToString());
				e.SetAttribute("FinishFlagReal", oper.FinishFlagReal ?? string.Empty);
				cfg.AppendChild(e);
			}
		}

		private static string S(XmlElement e, string name)
		{
			return e.GetAttribute(name);
		}

		private static uint U(XmlElement e, string name)
		{
			uint.TryParse(e.GetAttribute(name), out uint v);
			return v;
		}
	}
}
