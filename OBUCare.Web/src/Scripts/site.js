/* site.js: client code shared by the OBUCare pages (needs jQuery; loaded by _Layout).
 * obuDate(v, withTime)   "/Date(ms)/" or a Date -> "yyyy-MM-dd" (withTime: "yyyy-MM-dd HH:mm:ss");
 *                        null/undefined -> "", anything else as it is.
 * postForm(form, url, done)
 *                        on the form's submit, POSTs its fields by ajax to url and calls done(json); returns false.
 * obuGrid(table, url, params, columns, size)
 *                        grid over a [GridAction] action: POSTs page, size (default 20) and params (an object, or a
 *                        function giving one) as an ajax form post, and renders the answer {data, total} as rows of
 *                        the table's tbody, with a pager after the table. columns: [{field, title, format, render}]:
 *                        format 'date' | 'datetime' | function(value, row) -> text; render(row) -> html.
 *                        Returns {reload(params), go(page), rows}: reload merges params and shows page 1;
 *                        rows holds the data of the page shown.
 */
function obuDate(v, withTime) {
    if (v === null || v === undefined) return '';
    var m = /\/Date\((-?\d+)/.exec(v);
    if (!m && !(v instanceof Date)) return v;
    var d = m ? new Date(+m[1]) : v, p = function (n) { return (n < 10 ? '0' : '') + n; };
    var s = d.getFullYear() + '-' + p(d.getMonth() + 1) + '-' + p(d.getDate());
    return withTime ? s + ' ' + p(d.getHours()) + ':' + p(d.getMinutes()) + ':' + p(d.getSeconds()) : s;
}

function postForm(form, url, done) {
    $(document).on('submit', form, function () {
        $.post(url, $(this).serialize(), done).fail(function (x) { alert(x.status + ' ' + x.statusText); });
        return false;
    });
}

function obuGrid(table, url, params, columns, size) {
    var $t = $(table), grid = { page: 1, size: size || 20, rows: [] }, extra = {};
    if (!$t.find('thead').length)
        $t.prepend($('<thead><tr></tr></thead>').find('tr').append($.map(columns, function (c) {
            return $('<th>').text(c.title || c.field || '');
        })).end());
    if (!$t.find('tbody').length) $t.append('<tbody></tbody>');
    var $pager = $('<div class="pager"></div>').insertAfter($t);
    function cell(c, row) {
        if (c.render) return $('<td>').html(c.render(row));
        var v = row[c.field];
        v = c.format === 'date' ? obuDate(v) : c.format === 'datetime' ? obuDate(v, true) :
            c.format ? c.format(v, row) : (v === null || v === undefined ? '' : v);
        return $('<td>').text(v);
    }
    grid.go = function (page) {
        var data = $.extend({}, typeof params === 'function' ? params() : params, extra, { page: page, size: grid.size });
        return $.ajax({ type: 'POST', url: url, data: data, dataType: 'json',
            headers: { 'X-Requested-With': 'XMLHttpRequest' } }).done(function (r) {
            var pages = Math.max(1, Math.ceil(r.total / grid.size)), $b = $t.find('tbody').empty();
            grid.page = page; grid.rows = r.data || [];
            $.each(grid.rows, function (i, row) {
                $b.append($('<tr>').append($.map(columns, function (c) { return cell(c, row); })));
            });
            $pager.empty().append(
                $('<a href="#">&lt;</a>').toggle(page > 1).click(function () { grid.go(page - 1); return false; }),
                ' ' + page + ' / ' + pages + ' (' + r.total + ') ',
                $('<a href="#">&gt;</a>').toggle(page < pages).click(function () { grid.go(page + 1); return false; }));
        }).fail(function (x) { alert(x.status + ' ' + x.statusText); });
    };
    grid.reload = function (p) { $.extend(extra, p); return grid.go(1); };
    grid.go(1);
    return grid;
}
