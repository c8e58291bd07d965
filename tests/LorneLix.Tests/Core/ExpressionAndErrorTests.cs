/*
 * Tests three helpers: ExpressionBuilder, whose composed predicate expressions are compiled and
 * run over in-memory orders; PropertyHelper, which reads names, types and Display descriptions out
 * of lambda expressions; and ErrorRecorder, which stores error information per object and per
 * property of that object. Each test builds its own objects, so the tests share no state.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using LorneLix.ErrorRecording;
using LorneLix.Expressions;
using LorneLix.Extensions;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class ExpressionAndErrorTests
    {
        /// <summary>
        /// Order supplies a date, an int, a self-reference for chained member paths and a static
        /// property, with a Display description on two of them.
        /// </summary>
        public class Order
        {
            [Display(Description = "When it was placed")]
            public DateTimeOffset Placed { get; set; }
            public int Quantity { get; set; }
            /// <summary>
            /// Parent lets a lambda chain several member accesses; no Order instance is ever passed
            /// to the helpers, so only the expression's shape matters and null parents do no harm.
            /// </summary>
            public Order Parent { get; set; }
            [Display(Description = "Most per order")]
            public static int Limit { get; set; }
        }

        [Fact]
        public void BuiltPredicatesSelectTheMatchingItems()
        {
            var day = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // Order i has Quantity i and was placed i days after day, so each quantity equals its
            // day offset.
            var orders = Enumerable.Range(0, 10).Select(i => new Order { Placed = day.AddDays(i), Quantity = i }).ToList();

            var between = ExpressionBuilder.GetBetweenDatesExpression<Order>(day.AddDays(2), day.AddDays(4), o => o.Placed);
            var inList = ExpressionBuilder.GetValueInListExpression<Order, int>(new System.Collections.Generic.List<int> { 3, 8 }, o => o.Quantity);
            // Trace: between keeps days 2 to 4 with both ends included (quantities 2, 3, 4),
            // Not(inList) drops 3 to leave 2 and 4, and the Or adds 9, giving 2, 4, 9.
            var query = ExpressionBuilder.Or(ExpressionBuilder.And(between, ExpressionBuilder.Not(inList)), o => o.Quantity == 9).Compile();

            Assert.Equal(new[] { 2, 4, 9 }, orders.Where(query).Select(o => o.Quantity));
            // An empty set of values gives a predicate that matches no order.
            var none = ExpressionBuilder.GetValueInListExpression<Order, int>(new System.Collections.Generic.HashSet<int>(), o => o.Quantity).Compile();
            Assert.DoesNotContain(orders, o => none(o));
        }

        [Fact]
        public void PropertyHelperNamesAndDescribesProperties()
        {
            // The object cast wraps the member access in a conversion node, and the name is still
            // expected to come out as Quantity.
            Assert.Equal("Quantity", PropertyHelper.GetPropertyName((Order o) => (object)o.Quantity));
            Assert.Equal("Parent.Parent.Placed", PropertyHelper.GetPropertyNameChain((Order o) => o.Parent.Parent.Placed));
            Assert.Equal(typeof(int), PropertyHelper.GetPropertyType((Order o) => o.Quantity));
            Assert.Equal("When it was placed", PropertyHelper.GetPropertyDescription((Order o) => o.Placed));
            // A static property reached inside a lambda that takes an Order still yields just its
            // own name, with no chain.
            Assert.Equal("Limit", PropertyHelper.GetPropertyNameChain((Order o) => Order.Limit));
            // The parameterless lambda form reads the Display description of a static property.
            Assert.Equal("Most per order", PropertyHelper.GetPropertyDescription(() => Order.Limit));
            // An arithmetic body is not a member access, so no name can be taken from it.
            Assert.Throws<ArgumentException>(() => PropertyHelper.GetPropertyName((Order o) => o.Quantity + 1));
        }

        [Fact]
        public void ErrorRecorderKeepsErrorsPerObjectAndProperty()
        {
            var recorder = new ErrorRecorder();
            var order = new Order();
            var other = new Order();
            var error = new ErrorInformation { Message = "too many" };

            // The property-level error and the object-level error set next are kept apart, so
            // setting one does not replace the other.
            recorder.SetErrorInformationForProperty(order, o => o.Quantity, error);
            recorder.SetErrorInformation(order, new ErrorInformation { Message = "whole" });
            Assert.Same(error, recorder.GetErrorInformationForProperty(order, o => o.Quantity));
            // Errors are held per object, so an equal-looking second Order has none.
            Assert.Null(recorder.GetErrorInformationForProperty(other, o => o.Quantity));
            Assert.Equal("whole", recorder.GetErrorInformation(order).Message);

            // Clearing the property error leaves the object-level error in place.
            recorder.ClearErrorInformationForProperty(order, o => o.Quantity);
            Assert.Null(recorder.GetErrorInformationForProperty(order, o => o.Quantity));
            Assert.NotNull(recorder.GetErrorInformation(order));

            // The extension methods attach error information to the object itself, and the same
            // instance comes back.
            other.SetErrorInformation(error);
            Assert.Same(error, other.GetErrorInformation());
        }
    }
}
