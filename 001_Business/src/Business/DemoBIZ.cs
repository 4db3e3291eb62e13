/*
 * Serves fixed sample data as JSON for four HTTP handlers, with no database or service behind it.
 * Each static method builds a JSON text from a literal written with single quotes, swaps those
 * quotes for double quotes, and passes the result to HttpHelper.ResponseJsonWrite. The two
 * calendar methods read year and month from the request and compare them with the server clock to
 * choose between a filled payload and an empty one. The tree and multi-header methods ignore the
 * request and always return the same payload. The methods share no state, so they can be called in
 * any order.
 */
using System;
using System.Web;
using System.Web.UI;
using Dornelor;
using Model;

namespace Business
{
    /// <summary>
    /// Holds only static handlers, so callers never create an instance and nothing carries over
    /// between requests.
    /// </summary>
    public class DemoBIZ
    {
        /// <summary>
        /// Returns a calendar's entries for one month. It returns two sample entries when the
        /// requested month is the current one, and an empty Data array otherwise. The context is
        /// used only to read the two request values; the output goes through
        /// HttpHelper.ResponseJsonWrite, which receives only the JSON string.
        /// </summary>
        public static void FetchCLDHND1(HttpContext context)
        {
            // The HttpRequest indexer looks the key up across the query string, form, cookies and
            // server variables, and returns null when it finds none. Both values stay as raw
            // strings and are never parsed as numbers.
            string year = context.Request["year"];
            string month = context.Request["month"];
            string json = string.Empty;

            // The check is plain string equality against DateTime.Now, which is the server's local
            // clock. Month.ToString() has no zero padding, so in March "3" matches but "03" does
            // not, and "2022 " with a trailing space fails too. A missing parameter is null, which
            // never equals the formatted number, so it falls to the empty branch. Near midnight at
            // a month end, a client in another time zone can see its current month treated as not
            // current.
            if (year == DateTime.Now.Year.ToString() && month == DateTime.Now.Month.ToString())
            {
                // A verbatim string lets the literal span lines. Writing it with single quotes
                // avoids escaping every double quote inside @"...". Each entry carries an ID, a
                // DATE string in year-month-day form and a CONTENT text, all under Data.
                json = @"{'Success': true,'Data':[
                            {
                                'ID': 43434,
                                'DATE': '2022-12-03',
                                'CONTENT': '你好，世界！1'
                            },
                            {
                                'ID': 43435,
                                'DATE': '2022-12-04',
                                'CONTENT': '你好，世界！2'
                            }
                        ]}";
            }
            else
            {
                // Keeps the same envelope with Success true, so a client can read Data the same
                // way in both cases and simply finds no items.
                json = "{'Success': true,'Data':[]}";
            }
            // Turns the single-quoted literal into standard JSON with double-quoted keys and
            // strings. For this to work, no text inside the literals may contain an apostrophe,
            // because it would become a double quote too and break the JSON.
            json = json.Replace("'", "\"");
            // Writing happens once, after the payload is fully built and converted, so the client
            // never receives the single-quoted form.
            HttpHelper.ResponseJsonWrite(json);
        }
        /// <summary>
        /// Returns the plan cells for a calendar month, with the same year and month test against
        /// the server clock as FetchCLDHND1. Data is a list of objects, one per cell, each holding
        /// a planCldCellDataList array of plan items. The client must rely on the position of each
        /// object, because the cells carry no date field.
        /// </summary>
        public static void FetchCLDHND2(HttpContext context)
        {
            string year = context.Request["year"];
            string month = context.Request["month"];
            string json = string.Empty;

            // This comparison matches FetchCLDHND1 exactly, so both calendar endpoints always
            // agree on which month is current, including the unpadded month and null cases.
            if (year == DateTime.Now.Year.ToString() && month == DateTime.Now.Month.ToString())
            {
                // Only the fifth to ninth cells hold plans. Plan 15083 appears in the fifth, sixth
                // and seventh cells, and plan 15084 in the seventh, eighth and ninth. In each run,
                // ISSHOW is true only in the first cell where that ID appears, and false after
                // that. ROWINDEX stays fixed per plan (1 for 15083, 2 for 15084). That is why the
                // seventh cell holds both plans on separate rows. Any new sample plan that spans
                // several cells should follow the same pattern of ISSHOW and ROWINDEX.
                json = @"{'Success': true,'Data':[
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': [
                                        {
                                            'ID': 15083,
                                            'PLANNAME': '你好，世界！1',
                                            'STATUS': 1,
                                            'ROWINDEX': 1,
                                            'ISSHOW': true
                                        }
                                    ]
                                },
                                {
                                    'planCldCellDataList': [
                                        {
                                            'ID': 15083,
                                            'PLANNAME': '你好，世界！1',
                                            'STATUS': 1,
                                            'ROWINDEX': 1,
                                            'ISSHOW': false
                                        }
                                    ]
                                },
                                {
                                    'planCldCellDataList': [
                                        {
                                            'ID': 15083,
                                            'PLANNAME': '你好，世界！1',
                                            'STATUS': 1,
                                            'ROWINDEX': 1,
                                            'ISSHOW': false
                                        },
                                        {
                                            'ID': 15084,
                                            'PLANNAME': '你好，世界！2',
                                            'STATUS': 1,
                                            'ROWINDEX': 2,
                                            'ISSHOW': true
                                        }
                                    ]
                                },
                                {
                                    'planCldCellDataList': [
                                        {
                                            'ID': 15084,
                                            'PLANNAME': '你好，世界！2',
                                            'STATUS': 1,
                                            'ROWINDEX': 2,
                                            'ISSHOW': false
                                        }
                                    ]
                                },
                                {
                                    'planCldCellDataList': [
                                        {
                                            'ID': 15084,
                                            'PLANNAME': '你好，世界！2',
                                            'STATUS': 1,
                                            'ROWINDEX': 2,
                                            'ISSHOW': false
                                        }
                                    ]
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                },
                                {
                                    'planCldCellDataList': []
                                }
                            ]}";
            }
            else
            {
                // A regular (not verbatim) string that uses \r\n escapes for its line breaks. It
                // keeps the same outer shape, with Success true and a list of cell objects, but
                // every planCldCellDataList is empty. A client indexing cells by position
                // therefore gets an array of cell objects here too, instead of an empty Data
                // array. If the number of cells in the filled branch is changed, this list needs
                // the same change to keep the two shapes alike.
                json = "{'Success': true,'Data':[\r\n                                                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                },\r\n                                {\r\n                                    'planCldCellDataList': []\r\n                                }\r\n                            ]}";
            }
            // The same quote swap as in the filled branch. It runs after the if/else, so both
            // payloads are converted in one place.
            json = json.Replace("'", "\"");
            // Writes whichever of the two payloads the month test selected.
            HttpHelper.ResponseJsonWrite(json);
        }
        /// <summary>
        /// Returns a flat list of tree nodes for a tree table. The list is the same on every call,
        /// and the context parameter is never read. Parent and child links are carried by the data
        /// itself, not by nesting.
        /// </summary>
        public static void FetchTreeTableHND(HttpContext context)
        {
            string json = string.Empty;
            // Each node points to its parent through PID, and PID 0 marks a root, so IDs 1 and 8
            // are the two roots. The list is not sorted by ID, but every node's parent appears
            // earlier in the list than the node, so a client building the tree in one pass always
            // finds the parent already present. TYPE 0 nodes are named groups. TYPE 1 nodes have
            // an empty NAME and instead carry a T object with a TITLE and an UPDATETIME text, so a
            // client has to take a leaf's label from T.TITLE. REALID equals ID in every entry, and
            // SORT and BAK2 are 0 throughout.
            json = @"{'Success': true,'Data':[
                       {
                            'ID': 1,
                            'NAME': '泛依UI框架',
                            'PID': 0,
                            'REALID': 1,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 8,
                            'NAME': '泛依中台系统',
                            'PID': 0,
                            'REALID': 8,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 9,
                            'NAME': '组织',
                            'PID': 8,
                            'REALID': 9,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 10,
                            'NAME': '表格',
                            'PID': 8,
                            'REALID': 10,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 11,
                            'NAME': '流程',
                            'PID': 8,
                            'REALID': 11,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 12,
                            'NAME': '报表',
                            'PID': 8,
                            'REALID': 12,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 13,
                            'NAME': '',
                            'PID': 9,
                            'REALID': 13,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:13','TITLE':'组织-操作说明'}
                        },
                        {
                            'ID': 14,
                            'NAME': '',
                            'PID': 10,
                            'REALID': 14,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:14','TITLE':'表格-操作说明'}
                        },
                        {
                            'ID': 15,
                            'NAME': '',
                            'PID': 11,
                            'REALID': 15,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:15','TITLE':'流程-操作说明'}
                        },
                        {
                            'ID': 16,
                            'NAME': '',
                            'PID': 12,
                            'REALID': 16,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:16','TITLE':'报表-操作说明'}
                        },
                        {
                            'ID': 2,
                            'NAME': '日历组件',
                            'PID': 1,
                            'REALID': 2,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 3,
                            'NAME': '树组件',
                            'PID': 1,
                            'REALID': 3,
                            'TYPE': 0,
                            'SORT': 0,
                            'BAK2': 0
                        },
                        {
                            'ID': 4,
                            'NAME': '',
                            'PID': 2,
                            'REALID': 4,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:00','TITLE':'日历组件-API说明'}
                        },
                        {
                            'ID': 5,
                            'NAME': '',
                            'PID': 2,
                            'REALID': 5,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:00','TITLE':'日历组件-属性说明'}
                        },
                        {
                            'ID': 6,
                            'NAME': '',
                            'PID': 3,
                            'REALID': 6,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:00','TITLE':'树组件-API说明'}
                        },
                        {
                            'ID': 7,
                            'NAME': '',
                            'PID': 3,
                            'REALID': 7,
                            'TYPE': 1,
                            'SORT': 0,
                            'BAK2': 0,
                            'T':{'UPDATETIME':'2022-12-12 17:00','TITLE':'树组件-属性说明'}
                        }
                    ]}";
            // This literal, like the others, must stay free of apostrophes in its names and titles
            // for the quote swap to yield valid JSON.
            json = json.Replace("'", "\"");

            // There are no branches here, so every request gets exactly this payload.
            HttpHelper.ResponseJsonWrite(json);
        }
        /// <summary>
        /// Returns one multi-level header table. It holds x_header for the column headers, y_header
        /// for the row headers, and data for the cell values. The request is not read. The payload
        /// only supplies the structure, so any work of laying out the headers is left to the
        /// client.
        /// </summary>
        public static void FetchMultiHeaderTable(HttpContext context)
        {
            string json = string.Empty;
            // In each header, Type packs a kind and two numbers separated by '#'. The middle
            // number is the depth in the header tree, which can be checked through PCode. For
            // example, 366 has PCode '0' and depth 1, 367_11 points to 366 and has depth 2, 368_16
            // has depth 3, and 371_17 has depth 4. That deepest value, 4, equals max_y_level, and
            // the column side reaches depth 2, matching max_x_level. Roots use the bare Reserve1
            // as their Code, while detail nodes use Reserve1, an underscore and a suffix. For
            // calcu rows, the Code is the parent's Code plus '_' plus Reserve1. For example, the
            // parent 367_11 with Reserve1 370 gives 367_11_370.
            json = @"{
	                    'Success': true,
	                    'Data': [{
		                    'max_x_level': 2,
		                    'max_y_branchno': 4,
		                    'max_y_level': 4,
		                    'x_header': [{
				                    'Type': 'detail#1#2',
				                    'Name': '学历',
				                    'Code': '363',
				                    'PCode': '0',
				                    'Reserve1': 363,
				                    'Branchno': 0
			                    },
			                    {
				                    'Type': 'detail#2#0',
				                    'Name': '专科',
				                    'Code': '364_1',
				                    'PCode': '363',
				                    'Reserve1': 364,
				                    'Reserve2': '',
				                    'Branchno': 0
			                    },
			                    {
				                    'Type': 'detail#2#0',
				                    'Name': '本科',
				                    'Code': '364_2',
				                    'PCode': '363',
				                    'Reserve1': 364,
				                    'Reserve2': '',
				                    'Branchno': 0
			                    }
		                    ],
		                    'y_header': [{
				                    'Type': 'detail#1#4',
				                    'Name': '部门',
				                    'Code': '366',
				                    'PCode': '0',
				                    'Reserve1': 366,
				                    'Branchno': 1
			                    },
			                    {
				                    'Type': 'detail#2#4',
				                    'Name': 'welnelix',
				                    'Code': '367_11',
				                    'PCode': '366',
				                    'Reserve1': 367,
				                    'Reserve2': '',
				                    'Branchno': 1
			                    },
			                    {
				                    'Type': 'detail#3#3',
				                    'Name': '开发',
				                    'Code': '368_16',
				                    'PCode': '367_11',
				                    'Reserve1': 368,
				                    'Reserve2': '',
				                    'Branchno': 1
			                    },
			                    {
				                    'Type': 'detail#4#0',
				                    'Name': '技术',
				                    'Code': '371_17',
				                    'PCode': '368_16',
				                    'Reserve1': 371,
				                    'Reserve2': '',
				                    'Branchno': 1
			                    },
			                    {
				                    'Type': 'detail#4#0',
				                    'Name': '维护',
				                    'Code': '371_18',
				                    'PCode': '368_16',
				                    'Reserve1': 371,
				                    'Reserve2': '',
				                    'Branchno': 2
			                    },
			                    {
				                    'Type': 'calcu#3#0',
				                    'Name': '合计',
				                    'Code': '367_11_370',
				                    'PCode': '367_11',
				                    'Reserve1': 370,
				                    'Reserve2': '',
				                    'Branchno': 4
			                    },
			                    {
				                    'Type': 'calcu#4#0',
				                    'Name': '小计',
				                    'Code': '368_16_372',
				                    'PCode': '368_16',
				                    'Reserve1': 372,
				                    'Reserve2': '',
				                    'Branchno': 3
			                    }
		                    ],
		                    'data': [{
				                    'keycode': '367_11',
				                    'f_364_1': 3,
				                    'f_364_2': 1
			                    },
			                    {
				                    'keycode': '368_16',
				                    'f_364_1': 3,
				                    'f_364_2': 1
			                    },
			                    {
				                    'keycode': '371_17',
				                    'f_364_1': 1,
				                    'f_364_2': 0
			                    },
			                    {
				                    'keycode': '371_18',
				                    'f_364_1': 1,
				                    'f_364_2': 0
			                    },
			                    {
				                    'keycode': '367_11_370',
				                    'f_364_1': 3,
				                    'f_364_2': 1
			                    },
			                    {
				                    'keycode': '368_16_372',
				                    'f_364_1': 3,
				                    'f_364_2': 1
			                    }
		                    ]
	                    }]
                    }";
            // Tabs and line breaks in the literal are plain JSON whitespace, so the quote swap is
            // the only change needed before sending.
            json = json.Replace("'", "\"");

            // The whole table goes out in a single write, with Success true and a Data array that
            // holds one table object.
            HttpHelper.ResponseJsonWrite(json);
        }

    }
}
