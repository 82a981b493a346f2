/*
 * The global `question` that CQuestionnaire's script hands the module's skip patterns and masks:
 * setQoptions(skip, mask) takes their JSON, init() binds them to the rendered questionnaire.
 */
var question = (function ($) {
    var skipPatterns = [], masks = [];

    // While the response with the pattern's rid is checked, its show list is shown and its hide
    // list hidden; unchecked, the other way round.
    function applySkip(pattern) {
        var checked = $('input[data-rid="' + pattern.rid + '"]').is(':checked');
        $.each(pattern.checked.show, function (i, id) { $('#' + id).toggle(checked); });
        $.each(pattern.checked.hide, function (i, id) { $('#' + id).toggle(!checked); });
    }

    return {
        setQoptions: function (skip, mask) {
            skipPatterns = skip ? $.parseJSON(skip).skipPattern : [];
            masks = mask ? $.parseJSON(mask).txtMasks : [];
        },
        init: function () {
            $.each(masks, function (i, m) {
                $('input[type="text"][data-rid="' + m.rid + '"]').mask(m.mask);
            });
            $.each(skipPatterns, function (i, pattern) {
                // A radio is unchecked by checking another of its group, so the whole group is watched.
                var name = $('input[data-rid="' + pattern.rid + '"]').attr('name');
                $('input[name="' + name + '"]').change(function () { applySkip(pattern); });
                applySkip(pattern);
            });
        }
    };
}(jQuery));
