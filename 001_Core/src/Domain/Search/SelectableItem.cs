/*
 * Models an option in a selection list, with single-choice and multiple-choice variants that
 * differ only in type and constructors. The base stores either a string Id or a numeric IdNumeric,
 * depending on which constructor runs; the other keeps its default, null or 0. Only
 * SingleChoiceItem can be built with a numeric id. Each subclass constructor sets IsSelected,
 * which is false unless passed.
 */
using System;
using System.Collections.Immutable;
using Core.Data.DTO;

namespace Core.Domain.Search
{
     public  abstract class SelectableItem
     {
         public enum SelectionType
         {
             SingleSelection,
             MultipleSelection
         }
        protected SelectableItem(string id, string value)
        {
            Id = id;
            Value = value;
        }

        protected SelectableItem(int id, string value)
        {
            IdNumeric = id;
            Value = value;
        }

        public string Id { get; set; }
        public int  IdNumeric { get; set; }
        public string Value { get; set; }
        public Boolean IsSelected { get; set; }
     }
     
     public class SingleChoiceItem : SelectableItem
     {
        public SingleChoiceItem(string id, string value, bool isSelected = false) : base(id, value)
        {
            IsSelected = isSelected;
        }

        public SingleChoiceItem(int id, string value, bool isSelected = false) : base(id, value)
        {
            IsSelected = isSelected;
        }
    }

    public class MultipleChoiceItem : SelectableItem
    {
        public MultipleChoiceItem(string id, string value, bool isSelected = false) : base(id, value)
        {
            IsSelected = isSelected;
        }

   }
}
