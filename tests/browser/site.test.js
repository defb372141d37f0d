const { test } = require('node:test');
const assert = require('node:assert');
const { baseUrl, children } = require('./browser');

test('Default.aspx shows the path, and every script and style it names answers', async () => {
    const html = await (await fetch(baseUrl + '/Default.aspx')).text();

    assert.match(html, /<a id="nGUPathLink"[^>]*>Root (>|&gt;) Second<\/a>/);
    const urls = [...html.matchAll(/<(?:script|link)[^>]* (?:src|href)="([^"]+)"/g)].map(m => m[1].replace(/&amp;/g, '&'));
    assert.ok(urls.length >= 8, urls.join('\n'));
    for (const url of urls) {
        assert.strictEqual((await fetch(new URL(url, baseUrl + '/'))).status, 200, url);
    }
});

test('GetChildren answers up to 19 children of the key, and the same list again', async () => {
    const items = await children('1');

    assert.ok(items.length <= 19);
    items.forEach((item, i) => {
        assert.strictEqual(item.First, 'child for 1 ' + i);
        assert.match(item.Second, /^[0-9a-f]{32}$/);
    });
    assert.deepStrictEqual(await children('1'), items);
});
