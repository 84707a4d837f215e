/*
 * Reads text from a window's UI Automation tree by following a rule path, which is an array of
 * allowed control types for each depth below the window. GetChild walks the raw view depth first
 * and returns the first element at the last depth that is selected and has a name.
 * GetValueFromPath reads that element's Name and caches the element per window handle. Later calls
 * first read the cached element's value and do a fresh walk when that gives null or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;

namespace Plugins.Skype
{
    public class AutomationRetreiverHelper
    {
        /// <summary>
        /// Holds the last element found for each window handle; an entry is replaced on success and
        /// removed when reading it fails or gives null.
        /// </summary>
        private readonly Dictionary<IntPtr, AutomationElement> _cachedObjectsForHandle;
        
        public AutomationRetreiverHelper()
        {
            _cachedObjectsForHandle = new Dictionary<IntPtr, AutomationElement>();
        }

        public string GetTextFromPath(IntPtr windowHandle, ControlType[][] rules)
        {
            return GetValueFromPath(windowHandle, rules, t => t.ToString());
        }
        
        /// <summary>
        /// True when a walk from the window's root finds a selected, named element at the end of
        /// the rule path; nothing is read or cached here.
        /// </summary>
        public bool TestRulePath(IntPtr windowHandle, ControlType[][] rules)
        {
            return GetChild(AutomationElement.FromHandle(windowHandle), rules, 0, t => t.ToString()) != null;
        }

        private T GetValueFromPath<T>(IntPtr windowHandle, ControlType[][] rules, Func<string, T> extractValue) where T : class
        {
            try
            {
                if (_cachedObjectsForHandle.ContainsKey(windowHandle))
                {
                    try
                    {
                        // The cached path reads the element's value through TryGetValue, not its
                        // Name as the fresh walk below does.
                        var value = TryGetValue(_cachedObjectsForHandle[windowHandle], extractValue);
                        if (value != null)
                            return value;

                        _cachedObjectsForHandle.Remove(windowHandle);
                    }
                    catch (Exception)
                    {
                        _cachedObjectsForHandle.Remove(windowHandle); // in case of error, delete cached
                    }
                }

                // If no element matches, GetChild gives null and TryGetName gives null, and
                // calling ToString on that throws, so the outer catch returns null.
                var elementNode = GetChild(AutomationElement.FromHandle(windowHandle), rules, 0, extractValue);
                var val = extractValue(TryGetName(elementNode));
                if (val != null)
                {
                    if (_cachedObjectsForHandle.ContainsKey(windowHandle))
                    {
                        _cachedObjectsForHandle[windowHandle] = elementNode;
                    }
                    else
                    {
                        _cachedObjectsForHandle.Add(windowHandle, elementNode);
                    }
                    return val;
                }

                return default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        
        /// <summary>
        /// Depth-first search with backtracking: a child at depth ruleIndex must have one of the
        /// control types in rules[ruleIndex], compared by ProgrammaticName. With the Pane, List,
        /// ListItem path, a failed search under the first Pane moves on to its next sibling Pane.
        /// </summary>
        private AutomationElement GetChild<T>(AutomationElement parent, ControlType[][] rules, int ruleIndex, Func<string, T> extractValue) where T : class
        {
            TreeWalker walker = TreeWalker.RawViewWalker;
            var elementNode = walker.GetFirstChild(parent);
            while (elementNode != null)
            {
                if (rules[ruleIndex].Any(r => r.ProgrammaticName == elementNode.Current.ControlType.ProgrammaticName))
                {
                    // Only the last depth can return a match, and only if the element is selected
                    // and named; otherwise the next sibling is tried.
                    if (ruleIndex == rules.Length - 1 &&
                        TryGetIsSelected(elementNode) && TryGetName(elementNode) != null)
                    {
                        return elementNode;
                    }

                    var returnElementNode = ruleIndex < rules.Length - 1 ? GetChild(elementNode, rules, ruleIndex + 1, extractValue) : null;
                    if (returnElementNode != null)
                        return returnElementNode;
                }
                
                elementNode = walker.GetNextSibling(elementNode);
            }
            return null;
        }

        private static T TryGetValue<T>(AutomationElement child, Func<string, T> extractValue) where T : class
        {
            T value = null;

            if (child != null)
            {
                if (child.GetSupportedPatterns().Contains(ValuePattern.Pattern))
                {
                    var valuePattern = child.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
                    if (valuePattern != null)
                    {
                        value = extractValue(valuePattern.Current.Value);
                    }
                }

                // When present, the legacy IAccessible value overwrites the ValuePattern result;
                // if it throws NotImplementedException or NullReferenceException, the earlier
                // value stays.
                if ((bool)child.GetCurrentPropertyValue(AutomationElementIdentifiers.IsLegacyIAccessiblePatternAvailableProperty))
                {
                    LegacyIAccessiblePattern pattern = (LegacyIAccessiblePattern)child.GetCurrentPattern(LegacyIAccessiblePattern.Pattern);
                    try
                    {
                        // Child id 0 addresses the element itself rather than one of its children.
                        value = extractValue(pattern.GetIAccessible().get_accValue(0));
                    }
                    catch (NotImplementedException)
                    {
                    }
                    catch(NullReferenceException)
                    {
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// False for null elements and for elements without SelectionItemPattern.
        /// </summary>
        private static bool TryGetIsSelected(AutomationElement child)
        {
            if (child != null)
            {
                if (child.GetSupportedPatterns().Contains(SelectionItemPattern.Pattern))
                {
                    var selectionItemPattern = child.GetCurrentPattern(SelectionItemPattern.Pattern) as SelectionItemPattern;
                    if (selectionItemPattern != null)
                    {
                        return selectionItemPattern.Current.IsSelected;
                    }
                }
            }
            return false;
        }
        
        private static string TryGetName(AutomationElement child)
        {
            return child?.Current.Name;
        }
    }
}
