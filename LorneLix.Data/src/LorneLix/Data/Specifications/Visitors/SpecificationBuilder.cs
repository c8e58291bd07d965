/*
 * Parses a boolean expression over named terms, such as "a AND (b OR NOT c)", into one composite
 * specification, and offers string helpers to add a term to such an expression or remove one from
 * it. Parsing rewrites the text instead of building a tree. It normalises spacing and brackets,
 * then repeatedly replaces the first bracket-free NOT, AND or OR with a freshly keyed term whose
 * specification it stores in the caller's dictionary, until a single key remains. NOT is lifted
 * before AND, and AND before OR, which gives the usual precedence. Brackets work because the
 * patterns refuse operands that contain brackets until the inner group has shrunk to one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LorneLix.Data.Specifications.Visitors
{
    public static class SpecificationBuilder
    {
        /// <summary>
        /// Applied in order to normalise spacing: collapse whitespace runs to one space, drop
        /// spaces just inside brackets, then put one space before an opening bracket and after a
        /// closing one. For example, "a AND(b  OR c )" becomes "a AND (b OR c)".
        /// </summary>
        static readonly List<Tuple<Regex, string>> _ReplacementExpressions = new List<Tuple<Regex, string>>
        {
            new Tuple<Regex, string>(new Regex(@"\s+", RegexOptions.Compiled), " "),
            new Tuple<Regex, string>(new Regex(@"\(\s+", RegexOptions.Compiled), "("),
            new Tuple<Regex, string>(new Regex(@"\s+\)", RegexOptions.Compiled), ")"),
            new Tuple<Regex, string>(new Regex(@"([^\s\(])\(", RegexOptions.Compiled), "$1 ("),
            new Tuple<Regex, string>(new Regex(@"\)([^\)\s])", RegexOptions.Compiled), ") $1")
        };
        /// <summary>
        /// Matches a doubled bracket pair around bracket-free text, such as "((a OR b))", so that
        /// it can be reduced to one pair.
        /// </summary>
        static readonly Regex _ContainsRedundantBrackets = new Regex(@"\({2}([^\(\)]+?)\){2}", RegexOptions.Compiled);
        /// <summary>
        /// Matches a bracket pair around a single token with no spaces, such as "(a)", so that the
        /// token can be unwrapped.
        /// </summary>
        static readonly Regex _ContainsBracketsAroundLeafTerm = new Regex(@"\(([^\(\s]+?)\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Finds NOT followed by one bracket-free token. The lookahead skips a NOT that is directly
        /// followed by another NOT, so the innermost is lifted first: in "NOT NOT a" the match is
        /// "NOT a".
        /// </summary>
        static readonly Regex NOTexpressionRegex = new Regex(@"NOT (?!NOT )(?<Specification>[^\(\)\s]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches two bracket-free tokens joined by AND and refuses a right operand that starts
        /// with NOT. Matching is leftmost, so "a AND b AND c" lifts "a AND b" first, which groups
        /// left to right.
        /// </summary>
        static readonly Regex AndexpressionRegex = new Regex(@"(?<Left>[^\(\)\s]+) AND (?<Right>(?!NOT )[^\(\)\s]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// The right operand must not be the left operand of an AND still waiting on a bracketed
        /// group, since AND binds first.
        /// </summary>
        static readonly Regex orExpressionRegex = new Regex(@"(?<Left>[^\(\)\s]+) OR (?<Right>(?!NOT )[^\(\)\s]+)(?![^\(\)\s]| AND )", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Every intermediate composite is added to specificationTerms under a generated key, so
        /// the caller's dictionary grows. The result is the entry stored under the one key left
        /// after lifting.
        /// </summary>
        public static ISpecification<T> Build<T>(string expression, IDictionary<string, ISpecification<T>> specificationTerms)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (specificationTerms == null)
            {
                throw new ArgumentNullException("specificationTerms");
            }

            ValidateExpression(expression, specificationTerms);

            var finalExpression = LiftConnectiveExpressions(expression, ref specificationTerms);

            // Reached when the text does not reduce to a single known key, e.g. "a b" with no
            // connective, or a lone unknown term.
            if (!specificationTerms.ContainsKey(finalExpression))
            {
                throw new SpecificationParseException(string.Format("Invalid expression. Term '{0}' not found", finalExpression));
            }

            var finalSpecification = specificationTerms[finalExpression];

            return finalSpecification;
        }

        static void ValidateExpression<T>(string expression, IDictionary<string, ISpecification<T>> specifications)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new SpecificationParseException("expression cannot be an empty string.");
            }

            if (specifications == null || specifications.Count == 0)
            {
                throw new SpecificationParseException("specifications must contain at least one term");
            }
        }

        /// <summary>
        /// Normalises spacing first. It then repeatedly collapses doubled brackets and unwraps
        /// bracketed single tokens until neither pattern matches, and finally strips brackets that
        /// enclose the whole expression. For example, " ((a)) AND ( b OR c ) " becomes "a AND (b OR
        /// c)".
        /// </summary>
        public static string CleanExpression(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            foreach(var replacement in _ReplacementExpressions)
            {
                expression = replacement.Item1.Replace(expression, replacement.Item2);
            }

            // Loops because one pass does not reach nesting deeper than two: "(((a OR b)))"
            // becomes "((a OR b))", then "(a OR b)".
            while(_ContainsRedundantBrackets.IsMatch(expression))
            {
                expression = _ContainsRedundantBrackets.Replace(expression, "($1)").Trim();
            }

            // Loops because unwrapping one token can expose another bracket pair around a single
            // token.
            while(_ContainsBracketsAroundLeafTerm.IsMatch(expression))
            {
                expression = _ContainsBracketsAroundLeafTerm.Replace(expression, "$1").Trim();
            }
            
            expression = RemoveOuterBrackets(expression);
            
            return expression.Trim();
        }

        /// <summary>
        /// Strips a leading "(" and trailing ")" only while they form one matching pair around the
        /// whole text. Depth counts the brackets between them, and a ")" met at depth 0 means the
        /// first bracket closes early, as in "(a) AND (b)", which is returned unchanged. An
        /// unbalanced interior also stops the stripping.
        /// </summary>
        static string RemoveOuterBrackets(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            string trimmedExpression = expression.Trim();
            while(trimmedExpression.StartsWith("(") && trimmedExpression.EndsWith(")"))
            {
                int depth = 0;
                for(int i=1; i<trimmedExpression.Length-1; i++)
                {
                    switch(trimmedExpression[i])
                    {
                        case '(':
                            ++depth;
                            break;
                        case ')':
                            if (depth == 0)
                            {
                                return trimmedExpression;
                            }
                            --depth;
                            break;
                        default:
                            continue;
                    }
                }
                if (depth == 0)
                {
                    trimmedExpression = trimmedExpression.Substring(1, trimmedExpression.Length - 2);
                }
                else
                {
                    break;
                }
            }

            return trimmedExpression.Trim();
        }

        /// <summary>
        /// Each pass lifts at most one NOT, then one AND, then one OR. After each step it recurses
        /// whenever the text differs from this call's input, and recursion ends once a call leaves
        /// its input unchanged. Example with keys a, b and c: "a AND NOT b OR c" becomes "a AND
        /// term3 OR c", then "term4 OR c" with term4 = a AND term3, then "term5".
        /// </summary>
        static string LiftConnectiveExpressions<T>(string inputExpression, ref IDictionary<string, ISpecification<T>> specifications)
        {
            if (inputExpression == null)
            {
                throw new ArgumentNullException("inputExpression");
            }

            if (specifications == null)
            {
                throw new ArgumentNullException("specifications");
            }

            // The comparisons below are against the raw input, so text changed only by cleaning
            // also triggers one more recursive call, which then finds nothing to change.
            string expression = CleanExpression(inputExpression);

            expression = LiftNotExpressions(ref specifications, expression);

            if (expression != inputExpression)
            {
                expression = LiftConnectiveExpressions(expression, ref specifications);
            }

            expression = LiftAndExpressions(ref specifications, expression);

            if (expression != inputExpression)
            {
                expression = LiftConnectiveExpressions(expression, ref specifications);
            }

            expression = LiftOrExpressions(ref specifications, expression);

            if (expression != inputExpression)
            {
                expression = LiftConnectiveExpressions(expression, ref specifications);
            }

            return expression;
        }

        static string LiftNotExpressions<T>(ref IDictionary<string, ISpecification<T>> specifications, string expression)
        {
            if (specifications == null)
            {
                throw new ArgumentNullException("specifications");
            }

            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            var match = NOTexpressionRegex.Match(expression);

            if (match.Success)
            {
                var specificationMatch = match.Groups["Specification"];

                var specKey = specificationMatch.Value;

                if (!specifications.ContainsKey(specKey))
                {
                    throw new SpecificationParseException(string.Format("Invalid expression. Term '{0}' not found", specKey));
                }

                var baseSpec = specifications[specKey];

                var newSpec = baseSpec.Not();

                // The generated key is added before the text is rewritten, so later lifts in the
                // same parse can look it up.
                var newSpecificationKey = GetNewUniqueSpecificationKey(specifications);
                specifications.Add(newSpecificationKey, newSpec);
                // Replaces only the first occurrence, the same one Match found, since the new key
                // stands for that single match.
                expression = NOTexpressionRegex.Replace(expression, newSpecificationKey, 1);
                expression = CleanExpression(expression);
            }

            return expression;
        }

        static string LiftAndExpressions<T>(ref IDictionary<string, ISpecification<T>> specifications, string expression)
        {
            if (specifications == null)
            {
                throw new ArgumentNullException("specifications");
            }

            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            var match = AndexpressionRegex.Match(expression);

            if (match.Success)
            {
                var leftMatch = match.Groups["Left"];
                var rightMatch = match.Groups["Right"];

                var leftKey = leftMatch.Value;
                var rightKey = rightMatch.Value;

                if (!specifications.ContainsKey(leftKey))
                {
                    throw new SpecificationParseException(string.Format("Invalid expression. Term '{0}' not found", leftKey));
                }

                if (!specifications.ContainsKey(rightKey))
                {
                    throw new SpecificationParseException(string.Format("Invalid expression. Term '{0}' not found", rightKey));
                }

                var left = specifications[leftKey];
                var right = specifications[rightKey];

                // The composite keeps both operand specifications, and their keys stay in the
                // dictionary.
                var newSpec = left.And(right);
                var newSpecificationKey = GetNewUniqueSpecificationKey(specifications);
                specifications.Add(newSpecificationKey, newSpec);
                expression = AndexpressionRegex.Replace(expression, newSpecificationKey, 1);
                expression = CleanExpression(expression);
            }

            return expression;
        }

        static string LiftOrExpressions<T>(ref IDictionary<string, ISpecification<T>> specifications, string expression)
        {
            if (specifications == null)
            {
                throw new ArgumentNullException("specifications");
            }

            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            var match = orExpressionRegex.Match(expression);

            if (match.Success)
            {
                var leftMatch = match.Groups["Left"];
                var rightMatch = match.Groups["Right"];

                var leftKey = leftMatch.Value;
                var rightKey = rightMatch.Value;

                if (!specifications.ContainsKey(leftKey))
                {
                    throw new SpecificationParseException(string.Format("Invalid expression. Term '{0}' not found", leftKey));
                }

                if (!specifications.ContainsKey(rightKey))
                {
                    throw new SpecificationParseException(string.Format("Invalid expression. Term '{0}' not found", rightKey));
                }

                var left = specifications[leftKey];
                var right = specifications[rightKey];

                var newSpec = left.Or(right);
                var newSpecificationKey = GetNewUniqueSpecificationKey(specifications);
                specifications.Add(newSpecificationKey, newSpec);
                expression = orExpressionRegex.Replace(expression, newSpecificationKey, 1);
                expression = CleanExpression(expression);
            }

            return expression;
        }

        /// <summary>
        /// Starts from the current number of keys and steps past any "termN" already taken. Keys a,
        /// b and term2 give a count of 3 and so "term3"; keys a and term2 give 2, which is taken,
        /// so the result is "term3".
        /// </summary>
        static string GetNewUniqueSpecificationKey<T>(IDictionary<string, ISpecification<T>> specifications)
        {
            if (specifications == null)
            {
                throw new ArgumentNullException("specifications");
            }

            var uniqueKeys = new HashSet<string>(specifications.Keys);
            var i = uniqueKeys.Count;
            var term = string.Format("term{0}", i++);
            while (uniqueKeys.Contains(term))
            {
                term = string.Format("term{0}", i++);
            }

            return term;
        }

        /// <summary>
        /// Removes a term and one adjacent connective from an expression without parsing it.
        /// Brackets wrapping the term alone go first. The alternation then deletes "not term or",
        /// "not term and", "not term", " or term", "term or", " and term", "term and" or a lone
        /// term. It matches case-insensitively, and only where a space, a bracket or an end of the
        /// text bounds the term. Removing "a" from "a OR b" gives "b".
        /// </summary>
        public static string RemoveTermFromExpresssion(string expression, string term)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (term == null)
            {
                throw new ArgumentNullException("term");
            }

            var returnValue = expression;

            var singleTermRegex = new Regex(string.Format(@"\(\s*(?<Term>{0})\s*\)", term), RegexOptions.Compiled | RegexOptions.IgnoreCase);

            while(singleTermRegex.IsMatch(returnValue))
            {
                returnValue = singleTermRegex.Replace(returnValue, term);
            }

            var expressionRegex = string.Format(@"not {0}(?=[)\s]|$) or |not {0}(?=[)\s]|$) and |not {0}(?=[)\s]|$)| or {0}(?=[)\s]|$)|(?<=[(\s]|^){0} or | and {0}(?=[)\s]|$)|(?<=[(\s]|^){0} and |(?<=[(\s]|^){0}(?=[)\s]|$)", term);
            var replaceRegex = new Regex(expressionRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            returnValue = replaceRegex.Replace(returnValue, "");

            // Brackets emptied by the removal are dropped repeatedly, so "(())" disappears
            // entirely.
            while(returnValue.Contains("()"))
            {
                returnValue = returnValue.Replace("()", "");
            }

            return returnValue.Trim();
        }

        /// <summary>
        /// Appends with OR, so under AND-before-OR lifting, adding c to "a AND b" reads as (a AND
        /// b) OR c. Blank input returns the term alone.
        /// </summary>
        public static string AddTermToExpresssion(string expression, string term)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (term == null)
            {
                throw new ArgumentNullException("term");
            }

            if (string.IsNullOrEmpty(expression.Trim()))
            {
                return term;
            }

            return string.Format("{0} OR {1}", expression, term).Trim();
        }
    }
}
