/*
 * Stand-in for the maker's client framework (which can't be had): the object model that the
 * add-in and the PDM server stand-in exchange. Objects, links, graph nodes and graphs; property
 * names are case-insensitive. The JSON form is the one the CAD host stand-in writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace Briteza.Base.Object
{
    public class BritezaObject
    {
        public long id;
        public string type = "";
        public Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public BritezaObject() { }

        public BritezaObject(long _id, string _type)
        {
            id = _id;
            type = _type;
        }

        public BritezaObject(BritezaObject _obj)
        {
            id = _obj.id;
            type = _obj.type;
            AppendProp(_obj.properties, true);
        }

        public string GetPropVal(string _name)
        {
            string val;
            return properties.TryGetValue(_name, out val) && val != null ? val : "";
        }

        public void SetPropVal(string _name, string _val) { properties[_name] = _val; }

        public int GetIntPropVal(string _name)
        {
            int n;
            return int.TryParse(GetPropVal(_name), out n) ? n : 0;
        }

        public void SetIntPropVal(string _name, int _val) { SetPropVal(_name, _val.ToString()); }

        public long GetLongPropVal(string _name)
        {
            long n;
            return long.TryParse(GetPropVal(_name), out n) ? n : 0;
        }

        public bool GetBoolPropVal(string _name) { return Briteza.Base.DataHandler.CommonFunction.ConvertToBool(GetPropVal(_name)); }

        public void SetBoolPropVal(string _name, bool _val) { SetPropVal(_name, _val ? "true" : "false"); }

        public void DelProp(string _name) { properties.Remove(_name); }

        public bool IsPropDefine(string _name) { return properties.ContainsKey(_name); }

        public void RemoveEmptyPropVal()
        {
            foreach (var key in properties.Where(o => string.IsNullOrEmpty(o.Value)).Select(o => o.Key).ToList())
            {
                properties.Remove(key);
            }
        }

        public void AppendProp(IDictionary<string, string> _props, bool _bOverwrite)
        {
            foreach (var prop in _props)
            {
                if (_bOverwrite || !properties.ContainsKey(prop.Key))
                {
                    properties[prop.Key] = prop.Value;
                }
            }
        }

        public string GetKeyString() { return type + ":" + id; }

        public string GetKeyString2() { return type + "_" + id; }
    }

    public class BritezaLink : BritezaObject
    {
        public string lType = "";

        public BritezaLink() { }

        public BritezaLink(BritezaLink _link) : base(_link)
        {
            lType = _link.lType;
        }
    }

    public class BritezaGraphNode
    {
        public BritezaObject entity;
        public BritezaLink relation;
        public int strategy;
        public List<BritezaGraphNode> children = new List<BritezaGraphNode>();
        [JsonIgnore]
        private BritezaGraphNode m_parent;

        public BritezaGraphNode() { }

        public BritezaGraphNode(BritezaGraphNode _node)
        {
            entity = _node.entity == null ? null : new BritezaObject(_node.entity);
            relation = _node.relation == null ? null : new BritezaLink(_node.relation);
            strategy = _node.strategy;
            m_parent = _node.m_parent;
        }

        public BritezaGraphNode GetParentObjLink() { return m_parent; }

        public void SetParentObjLink(BritezaGraphNode _parent) { m_parent = _parent; }

        public void AddChildNode(BritezaGraphNode _child)
        {
            children.Add(_child);
            _child.m_parent = this;
        }

        public IList<BritezaGraphNode> GetAllNodes()
        {
            var lst = new List<BritezaGraphNode> { this };
            lst.AddRange(GetAllChildNodes());
            return lst;
        }

        public IList<BritezaGraphNode> GetAllChildNodes()
        {
            var lst = new List<BritezaGraphNode>();
            foreach (var child in children)
            {
                lst.AddRange(child.GetAllNodes());
            }
            return lst;
        }

        public IList<BritezaGraphNode> GetAllChildNodesByType(string _type)
        {
            return GetAllChildNodes().Where(o => o.entity.type.Equals(_type, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public ReadOnlyCollection<BritezaGraphNode> GetChildByType(string _type)
        {
            return children.Where(o => o.entity.type.Equals(_type, StringComparison.OrdinalIgnoreCase)).ToList().AsReadOnly();
        }

        public void RecurseSetParent()
        {
            foreach (var child in children)
            {
                child.m_parent = this;
                child.RecurseSetParent();
            }
        }
    }

    public class BritezaGraph
    {
        public List<BritezaGraphNode> roots = new List<BritezaGraphNode>();

        public IList<BritezaGraphNode> GetAllNodes()
        {
            return roots.SelectMany(o => o.GetAllNodes()).ToList();
        }

        public IList<BritezaGraphNode> GetNodesByClass(string _type)
        {
            return GetAllNodes().Where(o => o.entity.type.Equals(_type, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
